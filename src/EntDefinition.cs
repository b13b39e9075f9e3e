/*
 * Holds a snapshot of an ent that can be saved as XML and later turned back into a live ent. For
 * an ent loaded from a file, only the path is kept, and `makeEnt` reloads it through the file
 * system. Otherwise the definition keeps the ent's own system objects, and `makeEnt` adds them to
 * a new `Ent`, places its body, loads assets, and registers it with `Game` as the player or as a
 * planet.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace Moonwalk
{
    [Serializable, XmlRoot(Namespace = null, IsNullable = true, ElementName = "EntDefinition")]
    public class EntDefinition
    {
        public List<system> systems;
        public bool isPlayer;
        public String name;
        public bool isPlanet;
        public bool loadedFromFile;
        public string filePath = "";
        public Vector2 spawnLocation;

        /// <summary>
        /// `stuff` is not serialized; after an XML load it is the empty list from its initializer
        /// until `makeList` fills it.
        /// </summary>
        [XmlIgnore]
        private List<system> stuff = new List<system>();

        public EntDefinition() { }

        /// <summary>
        /// The `filepath` and `loadedFromFile` arguments are overridden when `e.fileName` is
        /// non-empty. When it is empty, `loadedFromFile` becomes false, but `filePath` keeps the
        /// argument.
        /// </summary>
        public EntDefinition(Ent e, String filepath, bool loadedFromFile, Vector2 spawnLocation)
        {
            systems = new List<system>();

            filePath = filepath;
            this.loadedFromFile = loadedFromFile;

            this.spawnLocation = spawnLocation;

            this.isPlayer = e.isPlayer;
            this.isPlanet = e.isPlanet;
            this.name = e.name;

            if (!e.fileName.Equals(""))
            {
                this.filePath = e.fileName;
                this.loadedFromFile = true;
            }
            else
            {
                this.loadedFromFile = false;
            }

			if(e.fileName.Equals(""))
			{
				// The system objects themselves are added, not copies, so this definition shares
				// them with the live ent.
				foreach(String s in e.systems.Keys)
				{
					systems.Add(e.systems[s]);
				}
			}

            makeList();
        }

        // get a specific system by name
        public system getSystem(String s)
        {
            // Returns the first system whose `getType()` equals `s`, or null if none does.
            foreach (system o in systems)
            {
                if (o.getType().Equals(s))
                {
                    return o;
                }
            }
            return null;
        }

        // stuff is a simple list so Ent.addSystem doesn't barf
        public void makeList()
        {
            // With a non-empty `filePath`, `stuff` is left as it was.
            if (filePath == "")
            {
                stuff = new List<system>();
                foreach (system o in systems)
                {
                    stuff.Add(o);
                }
            }
        }

        public Ent makeEnt(Vector2 position)
        {
            // An ent is only reloaded from a file if the flag is set and the path is neither null
            // nor empty.
            if (loadedFromFile && (filePath != null) && filePath != "")
            {
                return (Game.fileSystem.loadEnt(filePath, position));
            }

            makeList();

            Ent e =  new Ent();

            foreach (system s in stuff)
            {
                // Null entries in the list are skipped.
                if(s != null)
				{
					e.addSystem(s);
				}
            }

            // With a PhysBody the caller's position wins; an ent without one has no position to
            // set.
            if (e.hasSystem("PhysBody"))
            {
                e.getBody().lastPosition = position;
            }

            // Parents are set again after `loadAssets`, so that objects created while loading,
            // such as a `PhysBody`'s new Box2D body, are linked to the ent too.
            e.setParents();
            e.loadAssets();
            e.setParents();

            e.name = this.name;
            e.isPlayer = this.isPlayer;
            e.isPlanet = this.isPlanet;

            // Building a player ent replaces `Game.Player`; building a planet adds it to the
            // planet list and to the physics manager.
            if (e.isPlayer)
            {
                Game.Player = e;
            }
            if (e.isPlanet)
            {
                Game.Planets.Add(e);
                Game.physics.add(e.getBody());
            }
            // Keeping the path on the ent means that saving it again records the file instead of
            // its systems.
            e.fileName = filePath;
            return e;
        }
    }
}
