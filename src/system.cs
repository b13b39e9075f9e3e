/*
 * Abstract base for the components attached to an Ent. The XmlInclude list lets XmlSerializer
 * write and read a system-typed value as any of the listed subclasses.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace Moonwalk
{
   [XmlInclude(typeof(StaticMotion))]
   [XmlInclude(typeof(Animation))]
   [XmlInclude(typeof(AnimationSystem))]
   [XmlInclude(typeof(EntReleaser))]
   [XmlInclude(typeof(KeplerOrbit))]
   [XmlInclude(typeof(WeaponController))]
   [XmlInclude(typeof(PlanetWalker))]
   [XmlInclude(typeof(ForceField))]
   [XmlInclude(typeof(PEffect))]
   [XmlInclude(typeof(Liftable))]
   [XmlInclude(typeof(PlayerInteract))]
   [XmlInclude(typeof(Talkable))]
   [XmlInclude(typeof(HelpOverlay))]
   [XmlInclude(typeof(Enemy))]
   [XmlInclude(typeof(PlanetConstraint))]
   [XmlInclude(typeof(Sound))]
   [XmlInclude(typeof(SunBossEnemy))]

   [XmlRoot(ElementName = "system", Namespace = null, IsNullable = true)]
   [XmlInclude(typeof(Bullet))]
   [XmlInclude(typeof(Collectable))]
   [XmlInclude(typeof(Collector))]
   [XmlInclude(typeof(GravityField))]
   [XmlInclude(typeof(Health))]
   [XmlInclude(typeof(Inventory))]
   [XmlInclude(typeof(PhysBody))]
   [XmlInclude(typeof(Sprite))]
   [XmlInclude(typeof(Team))]
   [XmlInclude(typeof(Weapon))]
   public abstract class system
   {
      public abstract Ent getParent();
      public abstract void setParent(Ent p);

      public abstract String getType();
      public abstract void update(GameTime delta);
      public abstract void render(GameTime delta);
      /// <summary>
      /// Rebuilds state the XML leaves out, such as Sprite's texture and EntReleaser's live
      /// entities.
      /// </summary>
      public abstract void loadAssets();
      public abstract void die();
      /// <summary>
      /// The shown components act on the headers they handle and ignore all others.
      /// </summary>
      public abstract void receiveMessage(Message m);
   }
}
