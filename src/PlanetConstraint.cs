/*
 * Keeps an entity within a height band above the surface of its closest planet. Each update it
 * applies forces or corrects velocity. Above constraintDistance it pulls the entity toward the
 * planet with a cubic force. Below half that distance it removes any velocity aimed at the planet.
 * Anywhere under constraintDistance it halves the speed on each update while the speed exceeds
 * maxRadialVelocity. The "Sleep", "Disable" and "Enable" messages pause or switch off this
 * behaviour.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Serialization;

namespace Moonwalk
{
   [XmlRoot(ElementName = "PlanetConstraint", Namespace = null, IsNullable = true)]
   public class PlanetConstraint : system
   {
      private Ent parent;
      public float constraintDistance;
      public float constraintForce;
      public float maxRadialVelocity;
      public bool disabled;
      private Timer sleepTimer;

      public PlanetConstraint() { }

      public override void loadAssets() { }

      public override Ent getParent()
      {
         return parent;
      }

      public override void setParent(Ent p)
      {
         parent = p;
      }

      public override void update(GameTime t)
      {
         if (disabled) {
            return;
         }
         // While a sleep timer is running, the update only counts time. The timer is never reset,
         // so once it triggers the constraint runs on every later update. A null timer means the
         // entity was never put to sleep.
         if (sleepTimer != null && !sleepTimer.hasTriggered())
         {
            sleepTimer.increment(t);
         }
         else
         {
            Ent planet = Game.closestPlanetTo(parent);
            if (planet != null)
            {
               // Height is measured from the surface: centres 150 apart with a planet radius of
               // 100 give a distance of 50.
               float distance = Vector2.Distance(planet.getBody().getPosition(),
                  parent.getBody().getPosition()) - planet.getBody().getRadius();
               if (distance > constraintDistance)
               {
                  Vector2 dir = planet.getBody().getPosition() - parent.getBody().getPosition();
                  dir.Normalize();
                  float excess = distance - constraintDistance;
                  // The force magnitude is constraintForce * excess³; an excess of 2 with a force
                  // of 0.5 gives 4.
                  dir *= constraintForce*excess*excess*excess; //Cubic scaling
                  parent.getBody().applyForce(dir);
               }
               else if (distance < constraintDistance / 2.0f)
               {
                  Vector2 dir = planet.getBody().getPosition() -
                     parent.getBody().getPosition();
                  Vector2 vel = parent.getBody().getVelocity();
                  dir.Normalize();
                  // Only motion toward the planet is cancelled; a body moving away (negative dot)
                  // keeps its speed.
                  float dot = Math.Max(Vector2.Dot(vel, dir), 0f); //Component of velocity in to planet
                  Vector2 orth = dir;
                  orth.Normalize();
                  // orth is the inward radial part of the velocity; with dir (1, 0) and vel (3,
                  // 2), dot is 3 and the new velocity is (0, 2).
                  orth *= dot;
                  parent.getBody().setVelocity(parent.getBody().getVelocity() - orth);
               }
               if(distance < constraintDistance)
               {
                  // Length() is the total speed, not only the radial part. This check can run in
                  // the same update as the inward-velocity removal above.
                  if(parent.getBody().getVelocity().Length() > maxRadialVelocity)
                  {
                     parent.getBody().setVelocity(parent.getBody().getVelocity() * .5f);
                  }
               }
            }
         }
      }

      public override void render(GameTime t) { }

      public override void die() { }

      public override String getType()
      {
         return "PlanetConstraint";
      }

      public override void receiveMessage(Message m)
      {
         if (m.header == "Sleep")
         {
            // The (float) unboxing needs a boxed float in values[0]. Any other type throws
            // InvalidCastException. A new timer replaces any sleep that is already running.
            float time = (float)m.values[0];
            sleepTimer = new Timer(time, TimerType.Seconds);
         }
         else if(m.header == "Disable")
         {
            disabled = true;
         }
         else if(m.header == "Enable")
         {
            disabled = false;
         }
      }
   }
}
