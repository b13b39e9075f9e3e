using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Box2DX.Dynamics;

namespace Moonwalk
{
    /// <summary>
    /// Finds the collectable entities that touch the parent's body this step; the Inventory
    /// beside it takes them.
    /// </summary>
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "Collector")]
    public class Collector : system
    {
        Ent parent;

        public Collector()
        {
        }

        /// <summary>
        /// Each touching entity with a Collectable system, once, however many contacts it has.
        /// </summary>
        public List<Ent> listenCollections()
        {
            List<Ent> collected = new List<Ent>();
            foreach (Body b in Game.physics.collisionsOf(parent.getBody()))
            {
                Ent e = b.GetUserData() as Ent;
                if (e != null && e.hasSystem("Collectable") && !collected.Contains(e))
                {
                    collected.Add(e);
                }
            }
            return collected;
        }

        public override Ent getParent()
        {
            return parent;
        }

        public override void setParent(Ent p)
        {
            parent = p;
        }

        public override string getType()
        {
            return "Collector";
        }

        public override void update(GameTime delta)
        {
        }

        public override void render(GameTime delta)
        {
        }

        public override void loadAssets()
        {
        }

        public override void die()
        {
        }

        public override void receiveMessage(Message m)
        {
        }
    }
}
