/*
 * Runs the second level. initialize replaces the game's entity collections, loads the map, points
 * the camera at the player, caches the Ship and Part entities, then starts looping music.
 * itemCollected sets partCollected once the Part is picked up. Each later update scans the ship
 * body's physics contacts for the player and, on a match, sets levelWon and moves on. The map path
 * is a virtual property, so a subclass can reuse this flow with another map.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Box2DX.Collision;
using Box2DX.Dynamics;
using Box2DX.Common;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Moonwalk.Info;
using Microsoft.Xna.Framework.Media;

namespace Moonwalk.Levels
{
    class Level2 : Level
    {

        public Ent theShip;
        public Ent thePart;

        public Ent player2;

        public bool levelWon;
        public bool partCollected;

        protected virtual string mapFile { get { return "Maps/level2.xml"; } }

        public override void initialize()
        {
            // Fresh collections are created before the map loads, so entities from the level that
            // ran before do not stay in them.
            Game.Planets = new List<Ent>();
            Game.Ents = new Dictionary<int, Ent>();
            Game.entsForAddition = new List<Ent>();
            Game.entsForRemoval = new List<Ent>();
            map = Game.fileSystem.loadMap(mapFile);
            map.Load();
            Game.cameraController.setTarget(Game.Player);
            base.initialize();
            loadAssets();

            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(Game.contentManager.Load<Song>("ambient1"));
            MediaPlayer.Volume = GameInfo.MUSICVOLUME;
        }

        public override void loadAssets()
        {
            // Runs the game's add/remove pass before searching by name. Only the first match of
            // each name is kept, and a missing one stops the level with an exception.
            Game.add_remove_ents();
            List<Ent> ships = Game.getEntsWithName("Ship");
            if (ships.Count > 0)
            {
                theShip = ships[0];
            } else
            {
                throw new Exception("Test level needs an Ent named Ship");
            }
            List<Ent> parts = Game.getEntsWithName("Part");
            if (parts.Count > 0)
            {
                thePart = parts[0];
            }
            else
            {
                throw new Exception("Test level needs an Ent named Part");
            }
        }

        public override void update(GameTime t)
        {
            base.update(t);
            if (partCollected)
            {
                // The player is recognised by comparing each touching body's user data with the
                // player Ent.
                List<Body> collisions = Game.physics.collisionsOf(theShip.getBody());
                foreach (Body b in collisions)
                {
                    if (b.GetUserData().Equals(Game.Player))
                    {
                        // One match is enough, so the scan stops here.
                        levelWon = true;
                        break;
                    }
                }
            }
            if (levelWon)
            {
                nextLevel();
            }
        }

        /// <summary>
        /// The base handler runs first. The flag is set only when the collected item's parent is
        /// the cached Part, and nothing in this class resets it.
        /// </summary>
        public override void itemCollected(Collectable item)
        {
            base.itemCollected(item);
            if (item.getParent().Equals(thePart))
            {
                partCollected = true;
            }
        }

    }
}
