/*
 * Holds a set of entities that enter the game when the owning entity dies, each with its own
 * launch speed, launch angle and offset from the parent. The constructors store each entity as an
 * EntDefinition with a random angle and offset. loadAssets then rebuilds every live Ent from that
 * definition, because the ent and fx fields are skipped by the XML serializer. When the parent
 * dies, releaseEnts places each entity at the parent's last position plus its offset, gives it the
 * parent's last velocity plus its launch vector, and hands it to Game.addEnt. The setEnt* methods
 * tune a single entry, found by reference match on its Ent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Serialization;
using Moonwalk.Info;

namespace Moonwalk
{
   [XmlRoot(ElementName = "EntReleaser", Namespace = null, IsNullable = true)]
   [Serializable]
   public class EntReleaser : system
   {
      /// <summary>
      /// One released entity and its launch settings; only entDef, vel, angle and pos go into the
      /// XML, and ent is rebuilt from entDef.
      /// </summary>
      [XmlRoot(ElementName = "EntReleaser", Namespace = null, IsNullable = true)]
      public class ReleaseVelHelper {
         [XmlIgnore]
         public Ent ent;
         public EntDefinition entDef;
         public float vel, angle;
         public Vector2 pos;
         [XmlIgnore]
         public SoundEffect fx;

         public ReleaseVelHelper()
         {
         }

         public ReleaseVelHelper(Ent pObj, float pVel, float pAngle, Vector2 pPos, SoundEffect pFx) {
            ent = pObj;
            // entDef is the serialized form of the entity and the only source loadAssets uses to
            // recreate ent.
            entDef = new EntDefinition(pObj, "", false, Vector2.Zero);
            vel = pVel;
            angle = pAngle;
            pos = pPos;
            fx = pFx;
         }
      }
      public List<ReleaseVelHelper> aggregates;

      [XmlIgnore]
      private Ent parent;

      public EntReleaser()
      {
         aggregates = new List<ReleaseVelHelper>();
      }

      /// <summary>
      /// Each entity gets a random angle in [0, 2π) and an offset on each axis in [-r, r), where r
      /// is that entity's own body radius; for example radius 10 and a draw of 0.75 give 2 * 0.25 *
      /// 10 = 5. Every entity in pAggregates must therefore already have a body.
      /// </summary>
      public EntReleaser(Ent parent, List<Ent> pAggregates) {
         aggregates = new List<ReleaseVelHelper>();
         foreach (Ent ent in pAggregates) {
            //No escape velocity was given, assume a value of zero.
            aggregates.Add(new ReleaseVelHelper(ent, 0,
               (float)(Helpers.generator.NextDouble() * 2.0 * Math.PI),
               new Vector2(2*((float)Helpers.generator.NextDouble() - .5f) * ent.getBody().radius,
                  2*((float)Helpers.generator.NextDouble() - .5f) * ent.getBody().radius),
               null));
         }
         this.parent = parent;
      }

      /// <summary>
      /// Same random angle and offset as the other constructor, but every entity shares the launch
      /// speed pEscapeVel.
      /// </summary>
      public EntReleaser(Ent parent, List<Ent> pAggregates, float pEscapeVel) {
         aggregates = new List<ReleaseVelHelper>();
         foreach (Ent ent in pAggregates) {
            aggregates.Add(new ReleaseVelHelper(ent, pEscapeVel,
               (float)(Helpers.generator.NextDouble() * 2.0 * Math.PI),
               new Vector2(2*((float)Helpers.generator.NextDouble() - .5f) * ent.getBody().radius,
                  2*((float)Helpers.generator.NextDouble() - .5f) * ent.getBody().radius),
               null));
         }
         this.parent = parent;
      }

      public override Ent getParent()
      {
         return this.parent;
      }

      public override String getType()
      {
         return "EntReleaser";
      }

      public override void update(GameTime delta)
      {}

      public override void render(GameTime delta)
      {}

      public override void loadAssets()
      {
         foreach (ReleaseVelHelper vPair in aggregates) {
            // The existing ent is replaced by a fresh one, so Ent references taken before this
            // call no longer match in the setEnt* methods.
            vPair.ent = vPair.entDef.makeEnt(vPair.entDef.spawnLocation);
            vPair.ent.loadAssets();
         }
      }

      public override void setParent(Ent pParent)
      {
         this.parent = pParent;
      }

      public override void die()
      {
         releaseEnts();
      }

      /// <summary>
      /// Nothing is released unless the parent has a PhysBody.
      /// </summary>
      public void releaseEnts() {
         if (parent.hasSystem("PhysBody"))
         {
            // Last-frame position and velocity are used. For example, parent velocity (3, 0) with
            // vel 4 and angle π/2 gives a launch velocity of (3, 4).
            Vector2 parentPos = parent.getBody().lastPosition;
            foreach (ReleaseVelHelper vPair in aggregates) {
               vPair.ent.getBody().init(
                  new Vector2(
                     parentPos.X + vPair.pos.X,
                     parentPos.Y + vPair.pos.Y),
                  new Vector2(
                     parent.getBody().lastVelocity.X + vPair.vel * (float)Math.Cos(vPair.angle),
                     parent.getBody().lastVelocity.Y + vPair.vel * (float)Math.Sin(vPair.angle)));
               Game.addEnt(vPair.ent);
            }
         }
      }

      /// <summary>
      /// Entries are matched by reference; every matching entry is updated, and an Ent that is not
      /// in the list changes nothing.
      /// </summary>
      public void setEntVel(Ent ent, float pVel) {
         foreach (ReleaseVelHelper vPair in aggregates) {
            if (ent == vPair.ent) {
               vPair.vel = pVel;
            }
         }
      }

      public void setEntPos(Ent ent, Vector2 pPos) {
         foreach (ReleaseVelHelper vPair in aggregates) {
            if (ent == vPair.ent) {
               vPair.pos = pPos;
            }
         }
      }

      public void setEntAngle(Ent ent, float pAngle) {
         foreach (ReleaseVelHelper vPair in aggregates) {
            if (ent == vPair.ent) {
               vPair.angle = pAngle;
            }
         }
      }

      public void setEntSound(Ent ent, SoundEffect pFx) {
         foreach (ReleaseVelHelper vPair in aggregates) {
            if (ent == vPair.ent) {
               vPair.fx = pFx;
            }
         }
      }

      /// <summary>
      /// Builds a new list on each call, whereas getAggregates returns the live list that this
      /// releaser keeps using.
      /// </summary>
      public List<Ent> getEnts() {
         List<Ent> ents = new List<Ent>();
         foreach (ReleaseVelHelper vPair in aggregates) {
            ents.Add(vPair.ent);
         }
         return ents;
      }

      public List<ReleaseVelHelper> getAggregates() {
         return aggregates;
      }

      public override void receiveMessage(Message m) {}
   }
}
