/*
 * A level that is won either by collecting the entity named "part" and then touching the ship, or
 * by the boss entity's ID appearing among the dead entities. initialize replaces the game's entity
 * collections, loads and builds the sunboss map, aims the camera at the player, then calls
 * loadAssets. loadAssets looks up the Ship, part and boss entities and throws if any is missing.
 * Once the level is won, a ten-second timer shows the victory message and then moves to the next
 * level.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Box2DX.Dynamics;

using Moonwalk.Info;
using System;

namespace Moonwalk.Levels
{
    class SunBoss : Level
    {
        public Ent theShip;
        public Ent thePart;
        public Ent player2;
        public Ent boss;

        public bool levelWon;


        public override void initialize()
        {
            // New collections drop the entities of the previous level before the map adds its own.
            Game.Planets = new List<Ent>();
            Game.Ents = new Dictionary<int, Ent>();
            Game.entsForAddition = new List<Ent>();
            Game.entsForRemoval = new List<Ent>();
            map = Game.fileSystem.loadMap("Maps/sunboss.xml");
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
            // Runs before the name lookups below, each of which takes the first entity with that
            // name.
            Game.add_remove_ents();

            List<Ent> ships = Game.getEntsWithName("Ship");
            if (ships.Count > 0)
            {
                theShip = ships[0];
            }
            else
            {
                throw new Exception("Test level needs an Ent named Ship");
            }
            List<Ent> parts = Game.getEntsWithName("part");
            if (parts.Count > 0)
            {
                thePart = parts[0];
            }
            else
            {
                throw new Exception("Test level needs an Ent named Part");
            }
            List<Ent> bosses = Game.getEntsWithName("boss");
            if (bosses.Count > 0)
            {
                boss = bosses[0];
            }
            else
            {
                throw new Exception("Test level needs an Ent named boss");
            }

        }

        public override void update(GameTime t)
        {
            base.update(t);
            // After the part is picked up, any physics contact between the ship and the player
            // wins the level.
            if (partCollected)
            {
                List<Body> shipCollisions = Game.physics.collisionsOf(theShip.getBody());
                foreach (Body x in shipCollisions)
                {
                    if (x.GetUserData().Equals(Game.Player))
                    {
                        levelWon = true;
                        break;
                    }
                }
            }
            if(Game.deadEnts.Contains(boss.ID))
            {
                levelWon = true;
            }

            // levelWon is never cleared here, so the timer keeps counting each frame until
            // nextLevel is called.
            if (levelWon)
            {
                wintimer.increment(t);
                if (wintimer.hasTriggered())
                {
                    nextLevel();
                }
            }
        }

        /// <summary>
        /// The same ten-second timer drives the message in render and the level switch in update.
        /// </summary>
        public Timer wintimer = new Timer(10, TimerType.Seconds);
        public override void render(GameTime t)
        {
            if (levelWon)
            {
                SimpleGraphics.flashMessage(wintimer, t, "The alien was horribly burned in the sun, giving you the strength to continue on.");
            }
            base.render(t);
        }

        public bool partCollected;
        public override void itemCollected(Collectable item)
        {
            base.itemCollected(item);
            // Compares the collected item's parent entity with the part found in loadAssets.
            if (item.getParent().Equals(thePart))
            {
                partCollected = true;
            }
        }
    }
}
