/*
 * Describes a level as a list of ent definitions, a scrolling background, a world size and view
 * bounds, and can be saved as XML. Constructing a map with `fromRunningGame` set takes a snapshot
 * of every ent in `Game.Ents` together with the current background. `Load` does the reverse: it
 * removes the current ents and physics, builds a new physics manager sized to the world, recreates
 * each ent at its saved spawn location, and installs the background and a new input handler.
 * `viewBoundary` is not serialized; the corner vectors are kept instead.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using Box2DX.Collision;
using Box2DX.Common;
using Box2DX.Dynamics;

using System.Xml.Serialization;
using Moonwalk.Info;

namespace Moonwalk
{
    [Serializable, XmlRoot(Namespace = null, IsNullable = true, ElementName = "Map")]
    public class Map
    {
        public List<EntDefinition> definedEnts;
        public ScrollingBackground scrollingBackground;
        public Vector2 worldSize;
        public Vector2 viewTopLeft;
        public Vector2 viewBottomRight;

        [XmlIgnore]
        public FRect viewBoundary;

        public Map(bool fromRunningGame, Vector2 world, FRect viewBoundary)
        {
            // View settings are copied from the current map when there is one; otherwise they keep
            // their default values.
            if (Game.currentMap != null)
            {
                this.viewBoundary = Game.currentMap.viewBoundary;
                this.viewTopLeft = Game.currentMap.viewTopLeft;
                this.viewBottomRight = Game.currentMap.viewBottomRight;
            }

            this.worldSize = world;

            if (fromRunningGame)
            {
                definedEnts = new List<EntDefinition>();
                foreach (int entId in Game.Ents.Keys)
                {
                    Ent e = Game.Ents[entId];
                    EntDefinition entDefinition;
                    // An ent with a physics body spawns at the body's current position; one
                    // without a body spawns at zero.
                    if (e.hasSystem("PhysBody"))
                    {
                        entDefinition = new EntDefinition(
                        e, e.fileName, false,
                        e.getBody().getBody().GetPosition().toVector2());
                    }
                    else
                    {
                        entDefinition = new EntDefinition(
                        e, e.fileName, false,
                        Vector2.Zero);
                    }
                    // For an ent built in code, the `PhysBody` found here is the live ent's own
                    // object, because the definition shares the ent's systems. Writing its
                    // position and velocity here makes them part of the saved data.
                    if (e.hasSystem("PhysBody") && e.fileName.Equals(""))
                    {
                        ((PhysBody)entDefinition.getSystem("PhysBody")).lastPosition = e.getBody().getBody().GetPosition().toVector2();
                        ((PhysBody)entDefinition.getSystem("PhysBody")).lastVelocity = e.getBody().getBody().GetLinearVelocity().toVector2();
                    }
                    else
                    {
                        if (e.fileName != "" && e.fileName != null)
                        {
                            // A file-backed ent keeps only its path; clearing its systems means
                            // that loading the map reads the file again.
                            entDefinition.loadedFromFile = true;
                            entDefinition.systems.Clear();
                        }
                    }
                    definedEnts.Add(entDefinition);
                }

                scrollingBackground = Game.scrollingBackground;
            }
        }

        public Map() { }

        public void Update(GameTime delta) { }

        public void Load()
        {
            // Each ent's body is removed from the old physics manager before that manager is
            // dropped. The ents are not killed: a dying player would be mourned and the level
            // reloaded over the new map, and dying ents would release others into it.
            foreach (Ent e in Game.Ents.Values)
            {
                // Bodies are removed while the old manager is still `Game.physics`.
                Game.physics.remove(e.getBody());
            }
            Game.Ents.Clear();
            Game.Planets.Clear();
            Game.physics = null;

            // The new manager has to exist before any ent is made, because `makeEnt` adds planets
            // to `Game.physics`.
            Game.physics = new PhysicsManager(worldSize);

            foreach (EntDefinition e in definedEnts)
            {
                Game.addEnt(e.makeEnt(e.spawnLocation));
            }
            scrollingBackground.loadAssets();
            // The Background option holds for every map's background, not only the one shown
            // when it was set.
            scrollingBackground.enabled = Game.config.scrollingBackgroundOn;
            // The loaded background replaces the one shown before.
            Game.scrollingBackground = scrollingBackground;

            // A new input handler is created, discarding the previous one.
            Game.input = new Input();
        }
    }
}
