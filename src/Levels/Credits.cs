/*
 * Credits is a level that resets the game's entity collections, loads its map from XML, points the
 * camera at the player and starts looping music. It then spawns one text entity per credit line,
 * each on a circular orbit around the origin. Each credit gets a random start angle, a radius
 * between 7 and 9, and an angular speed between 0.15 and 0.4 with a random sign. The entity
 * carries a credits-mode HelpOverlay, a circular KeplerOrbit and a sensor body outside gravity.
 * update moves to the next level once partCollected is set and the ship's body touches the player.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Box2DX.Dynamics;

namespace Moonwalk.Levels
{
    class Credits : Level
    {
        public Ent theShip;
        public Ent thePart;
        public Ent player2;

        public bool levelWon = false;
        public bool partCollected = false;

        public override void initialize()
        {
            // The shared collections are replaced before map.Load, so the level starts from empty
            // ones.
            Game.Planets = new List<Ent>();
            Game.Ents = new Dictionary<int, Ent>();
            Game.entsForAddition = new List<Ent>();
            Game.entsForRemoval = new List<Ent>();
            // Create the world
            map = Game.fileSystem.loadMap("Maps/Credits.xml");
            
            map.Load();
           
            // initialize the camera target
            Game.cameraController.setTarget(Game.Player);
            

            // Game.Player is read for the camera target only after map.Load has run.
            base.initialize();
            // Load all our assets
            loadAssets();
            // The song repeats and takes its volume from GameInfo.MUSICVOLUME.
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(Game.contentManager.Load<Song>("ambient1"));
            MediaPlayer.Volume = Moonwalk.Info.GameInfo.MUSICVOLUME;

            
            
            // constants for credits generation
            float innerOrbit = 7.0f;
            float outerOrbit = 9.0f;
            float minAngular = 0.15f;
            float maxAngular = 0.4f;
            System.Random generator = new System.Random();

            // Each entry has a name and a role split by a newline; the leading spaces shift the
            // second line under the first.
            List<string> credits = new List<string>();
            credits.Add("Avery Stone\n     Programming");
            credits.Add("Morgan Hale\n   Project Leader");
            credits.Add("Jordan Vance\n  Programming");
            credits.Add("Casey Brooks\n  Design, Writing");
            credits.Add("Riley Quinn\n Programming, Art");
            credits.Add("Taylor Lane\n    Art");
            credits.Add("Sam Porter\n Design, Writing, Sound");
            credits.Add("Drew Ellis\n    Art");
            credits.Add("Jamie Frost\n   Art");

            foreach (String credit in credits)
            {
                // theta lies in [0, 2π). The position takes sine for x and cosine for y, so theta
                // 0 gives (0, orbit).
                float theta = (float)generator.NextDouble() * 2 * (float)3.14159;
                // Maps NextDouble into [7, 9): 0.5 gives 8.
                float orbit = (float)generator.NextDouble() * (outerOrbit - innerOrbit) + innerOrbit;
                // Same mapping into [0.15, 0.4): 0.5 gives 0.275.
                float angular = (float)generator.NextDouble() * (maxAngular - minAngular) + minAngular;
                // Next(2) returns 0 or 1, so this multiplies by -1 or +1 and picks the orbit
                // direction.
                angular = angular * (generator.Next(2) * 2 - 1);
                Ent text = new Ent();
                Vector2 position = new Vector2((float)System.Math.Sin(theta) * orbit, (float)System.Math.Cos(theta) * orbit);

                HelpOverlay helpOverlay = new HelpOverlay();
                helpOverlay.isCreditsOverlay = true;
                helpOverlay.rendersOnlyWhenZoomed = false;
                helpOverlay.overlayAsset = "pixel";
                helpOverlay.text = credit;
                // Equal axes, zero eccentricity and centre and focus both at the origin make a
                // circle. phi 0 matches cosPhi 1 and sinPhi 0.
                KeplerOrbit o = new KeplerOrbit();
                o.a = orbit;
                o.b = orbit;
                o.center = new Vector2(0, 0);
                o.focus = new Vector2(0, 0);
                o.eccentricity = 0;
                o.phi = 0;
                o.cosPhi = 1;
                o.sinPhi = 0;
                o.angularVelocity = angular;
                o.rotationSpeed = 0;

                PhysBody b = new PhysBody();
                
                // A sensor body with pulledByGravity false, so add_remove_ents never registers it
                // with physics; the orbit drives the motion.
                b.makeSensor(position, 0.1f);
                b.lastPosition = position;
                b.pulledByGravity = false;

                text.isPlayer = false;
                text.isPlanet = false;

                helpOverlay.setParent(text);
                o.setParent(text);
                b.setParent(text);
                // Assets are loaded here because the overlay is built in code rather than by the
                // map loader.
                helpOverlay.loadAssets();
                text.addSystem(helpOverlay);
                text.addSystem(o);
                text.addSystem(b);
                Game.addEnt(text);
            }
        }

        public override void loadAssets()
        {
        }

        public override void update(GameTime t)
        {
            base.update(t);
            if (partCollected)
            {
                List<Body> thingsOn = Game.physics.collisionsOf(theShip.getBody());
                foreach (Body b in thingsOn)
                {
                    // Bodies carry their entity as user data, so the player is found by comparing
                    // it to Game.Player.
                    if (b.GetUserData().Equals(Game.Player))
                    {
                        levelWon = true;
                        break;
                    }
                }
            }
            if (levelWon)
                Level.nextLevel();
        }
        /// <summary>
        /// The base handling runs first; only collecting thePart sets partCollected.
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
