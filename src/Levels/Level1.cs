/*
 * Loads the first level's map, finds the entities named "Ship" and "Part", and plays looping
 * ambient music. Collecting the part sets a flag. After that, each update checks whether the
 * player's body touches the ship, and once it does, the game advances to the next level.
 */
using System.Collections.Generic;
using Moonwalk;
using Box2DX.Dynamics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Moonwalk.Info;

namespace Moonwalk.Levels
{
    class Level1 : Level
    {
        public Ent theShip = null;
        public Ent thePart = null;
        public Ent player2 = null;

        public bool levelWon = false;
        public bool partCollected = false;


        public override void initialize()
        {
            // The global entity collections are replaced before the map loads, so the level starts
            // from empty collections.
            Game.Planets = new List<Ent>();
            Game.Ents = new Dictionary<int, Ent>();
            Game.entsForAddition = new List<Ent>();
            Game.entsForRemoval = new List<Ent>();

            map = Game.fileSystem.loadMap("Maps/level1.xml");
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
            // Runs before the name lookups below. Each lookup throws if its entity is missing and
            // uses only the first match.
            Game.add_remove_ents();
            List<Ent> ships = Game.getEntsWithName("Ship");
            if (ships.Count > 0)
                theShip = ships[0];
            else
                throw new System.Exception("Test level needs an Ent named Ship");

            List<Ent> parts = Game.getEntsWithName("Part");
            if (parts.Count > 0)
                thePart = parts[0];
            else
                throw new System.Exception("Test level needs an Ent named Part");
        }

        public override void update(GameTime t)
        {
            base.update(t);
            if (partCollected)
            {
                // The check starts only after the part is collected. Each body touching the ship
                // has its user data compared with the player.
                List<Body> collisions = Game.physics.collisionsOf(theShip.getBody());
                foreach (Body b in collisions)
                    if (((Ent)b.GetUserData()).Equals(Game.Player))
                    {
                        levelWon = true;
                        break;
                    }
            }
            if (levelWon)
            {
                Level.nextLevel();
            }
        }

        public override void itemCollected(Collectable item)
        {
            base.itemCollected(item);
            // Every item goes through the base handling, but only the item whose parent is thePart
            // counts toward winning.
            if (item.getParent().Equals(thePart))
            {
                partCollected = true;
            }
        }
    }
}
