/*
 * Pushes other non-planet entities inside a circular sensor that follows the parent's body,
 * applying a fixed force vector each update. When orientable, the force is turned to the parent
 * body's angle and keeps its length. With cancelsMomentum, each touched entity also gets its
 * velocity set along the force direction and a "Sleep" message for its PlanetConstraint system.
 */
using System;
using Moonwalk.Info;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Box2DX.Dynamics;

namespace Moonwalk
{
    public class ForceField : system
    {
        Ent parent;

        public Vector2 force;
        public PhysBody sensor;
        public bool orientable;
        public bool cancelsMomentum;

        public ForceField() { }

        public ForceField(Ent parent, Vector2 force, float radius)
        {
            setParent(parent);
            this.force = force;
            sensor = new PhysBody();
            // The sensor starts at the parent body's last position with the given radius, and
            // gravity does not pull it.
            sensor.makeSensor(parent.getBody().lastPosition, radius);
            sensor.pulledByGravity = false;
        }

        public override Ent getParent()
        {
            return parent;
        }

        public override void setParent(Ent p)
        {
            parent = p;
        }

        public override void die()
        {
            // Only the sensor is removed from the physics world.
            Game.physics.remove(sensor);
        }

        public override void update(GameTime delta)
        {
            sensor.setPosition(parent.getBody().getPosition());
            if (orientable)
            {
                setOrientation(parent.getBody().getAngle());
            }
            foreach (Body b in Game.physics.collisionsOf(sensor))
            {
                // Each colliding body's user data must be an Ent; the parent and planets are
                // skipped.
                Ent entFound = (Ent)b.GetUserData();
                if (!entFound.isPlanet && entFound != parent)
                {
                    entFound.getBody().applyForce(force);
                    if (cancelsMomentum)
                    {
                        Vector2 vel = entFound.getBody().getVelocity();
                        vel.Normalize();
                        Vector2 f = force;
                        f.Normalize();
                        float dotProdMag = Vector2.Dot(vel, f);
                        entFound.getBody().setVelocity(entFound.getBody().getVelocity().Length() * dotProdMag * f);
                        // The velocity ends as the force direction times 15. For example, a force
                        // of (0, -40) leaves a velocity of (0, -15).
                        entFound.getBody().setVelocity(f * 15);
                        entFound.sendMessage(new Message(this, "PlanetConstraint", "Sleep", new Object[] { 4f }));
                    }
                }
            }
        }

        public void setOrientation(float radians)
        {
            // Only the direction changes; the current force's length is kept.
            float magnitude = force.Length();
            force = Helpers.polarToRectangular(radians, magnitude);
        }

        public override void render(GameTime delta)
        {

        }

        public override void receiveMessage(Message m)
        {
            
        }

        public override void loadAssets()
        {
            // sensor must already be set, by the full constructor or by deserialized data, before
            // this runs.
            sensor.loadAssets();
        }

        public override string getType()
        {
            return "ForceField";
        }
    }
}
