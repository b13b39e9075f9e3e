/*
 * Consumes the items the parent's Collector reports on each update. For every entity from
 * listenCollections, it reads the Collectable, adds fuel to the goal manager when the first value
 * is "Fuel", reports the item to the current level and kills the item entity. The Collector is
 * looked up in the constructor and again in loadAssets, so an Inventory built with the
 * parameterless constructor needs setParent and loadAssets before update.
 */
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Moonwalk {
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "Inventory")]
    public class Inventory : system
    {
        Ent parent;
        Collector collector;

        public Inventory()
        {
        }

        public Inventory(Ent p)
        {
            parent = p;
            collector = (Collector)p.getSystem("Collector");
        }

        public override void setParent(Ent p)
        {
            parent = p;
        }

        public override Ent getParent()
        {
            return parent;
        }

        public override void die()
        {
        }

        public override void loadAssets()
        {
            collector = (Collector)parent.getSystem("Collector");
        }

        public override void update(GameTime delta)
        {
            List<Ent> collections = collector.listenCollections();
            foreach (Ent e in collections)
            {
                Collectable c = (Collectable)e.getSystem("Collectable");
                // Collectable values are read by position: index 0 is the kind name, and for fuel,
                // index 1 is parsed as the amount. float.Parse throws on text that is not a
                // number.
                if (c.values.ElementAt(0).Equals("Fuel"))
                {
                    Game.goalManager.fuel += float.Parse(c.values.ElementAt(1));
                    Game.soundManager.playAt(c.collectionSound, e.getBody().lastPosition, 0f, 1f);
                }
                // Every collected item, fuel or not, is reported to the level and then destroyed.
                Moonwalk.Levels.Level.currentLevel.itemCollected(c);
                e.die();
            }
        }

        public override void render(GameTime delta)
        {

        }

        public override string getType()
        {
            return "Inventory";
        }

        public override void receiveMessage(Message m)
        {
        }
    }
}
