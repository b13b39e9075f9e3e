/*
 * Runs the third level with the same setup as Level2 but a fixed map path. The win rule differs:
 * each update asks the player's PlayerInteract system which item it holds. The part counts as
 * collected only while it is carried, and the flag goes back to false once the part is let go.
 * While the part is held, touching the ship's body sets levelWon and calls nextLevel.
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
    class Level3 : Level
    {

        public Ent theShip;
        public Ent thePart;

        public Ent player2;

        public bool levelWon;
        public bool partCollected;

        public override void initialize()
        {
            Game.Planets = new List<Ent>();
            Game.Ents = new Dictionary<int, Ent>();
            Game.entsForAddition = new List<Ent>();
            Game.entsForRemoval = new List<Ent>();
            // The map path is fixed here rather than coming from an overridable property.
            map = Game.fileSystem.loadMap("Maps/level3.xml");
            map.Load();
            Game.cameraController.setTarget(Game.Player);
            base.initialize();
            loadAssets();

            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(Game.contentManager.Load<Song>("ambient1"));
        }


        public override void loadAssets()
        {
            // As in Level2, this requires at least one Ent named Ship and one named Part, and
            // keeps the first of each.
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

        private void checkIfPartCollected()
        {
            // The held item is compared with the cached Part by reference, so only that exact Ent
            // counts.
            PlayerInteract pi = (PlayerInteract) Game.Player.getSystem("PlayerInteract");
            if (pi.getHeldItem() == thePart)
            {
                partCollected = true;
            }
            else
            {
                partCollected = false;
            }
        }


        public override void update(GameTime t)
        {
            base.update(t);
            // The check runs before the ship test on every frame, so dropping the part before
            // reaching the ship prevents the win.
            checkIfPartCollected();
            if (partCollected)
            {
                // The ship's contacts are scanned only while the part is held.
                List<Body> collisions = Game.physics.collisionsOf(theShip.getBody());
                foreach (Body b in collisions)
                {
                    if (b.GetUserData().Equals(Game.Player))
                    {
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

    }
}
