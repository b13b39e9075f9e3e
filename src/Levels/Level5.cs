/*
 * Runs level five. It loads the map from Maps/level5.xml and finds the ship and part Ents by name.
 * Collecting the part reaches the level through itemCollected, which sets partCollected; update
 * then checks each frame whether the player overlaps the ship and, if so, moves to the next level.
 * generateDebugPlats builds three rings of static platforms: one around the origin and one around
 * each of the second and third planets.
 */
using System;
using System.Collections.Generic;
using Moonwalk;
using Moonwalk.Info;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Box2DX.Collision;
using Box2DX.Dynamics;
using Box2DX.Common;

namespace Moonwalk.Levels
{
    class Level5: Level
    {
        public Ent theShip = null;
        public Ent thePart = null;
        public Ent player2 = null;
        public bool levelWon = false;
        public bool partCollected = false;

        public override void initialize()
        {
            // The global entity collections are replaced before the map loads, so the map starts
            // from empty collections instead of the previous level's.
            Game.Planets = new List<Ent>();
            Game.Ents = new Dictionary<int, Ent>();
            Game.entsForAddition = new List<Ent>();
            Game.entsForRemoval = new List<Ent>();
            map = Game.fileSystem.loadMap("Maps/level5.xml");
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
            // Pending additions and removals are applied before the name lookups. The first Ent
            // named Ship and the first named Part are kept, and a level missing either one throws.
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

        public override void itemCollected(Collectable item)
        {
            base.itemCollected(item);
            // This compares the collected item's owning Ent with thePart; any other collectable
            // gets only the base handling.
            if (item.getParent().Equals(thePart))
            {
                partCollected = true;
            }
        }



        public override void update(GameTime t)
        {
            base.update(t);
            if (partCollected)
            {
                // Once the part is held, any body overlapping the ship whose user data is the
                // Player wins the level.
                List<Box2DX.Dynamics.Body> overlaps = Game.physics.collisionsOf(theShip.getBody());
                foreach (Box2DX.Dynamics.Body b in overlaps)
                {
                    if (((Ent)b.GetUserData()).Equals(Game.Player))
                    {
                        levelWon = true;
                        break;
                    }
                }
            }
            if (levelWon)
            {
                Level.nextLevel();
            } 
        }

        // Generates rings of debug platforms around the planets.
        public void generateDebugPlats()
        {
            // First ring.
            for (int i = 0; i < 24; i++)
            {
                Ent e = new Ent();
                // Platforms come in groups of four that share one facing angle, degree. angle
                // advances by 0.75/28 of a full turn per platform.
                float degree = (float)(Math.Floor(i / 4.0f) * Math.PI / 3.5 / 1.3333333333333333);
                float angle = (float)((i / 28.0f) * Math.PI * 2.0 / 1.3333333333333333);
                // r = 1/|cos(degree - angle)| is the polar form of a straight line whose normal
                // points along degree, so each group lies on a flat segment instead of a circle.
                // For example, i = 0 gives degree 0, angle 0, distToP 1 and radius 6.
                // Near-perpendicular angles, where the value blows up, fall back to 1.
                float distToP = (float)Math.Abs(1.0f / Math.Cos(degree - angle));
                if (float.IsInfinity(distToP) || distToP > 100)
                {
                    distToP = 1;
                }
                // The base radius grows by 1/3 every 1.5 platforms, so i = 3 gives 6 + 2/3. Odd
                // platforms are twice as wide (0.75 instead of 0.375) to match the long sprite,
                // and rotation pi/2 + degree lays each platform along its line.
                PhysBody body = new PhysBody(e,
                    Helpers.polarToRectangular(
                        angle,
                        (float)(distToP * (6 + (Math.Floor(i/1.5f)/3.0f)))),
                    (float)(75.0f*(1+(i%2))/200.0f),//width
                    6.0f/36.0f,//height
                    1000000,
                    (float)(Math.PI / 2 + degree),
                    0.75f);
                // Each platform has mass 1000000 and ignores gravity; StaticMotion gets the name
                // of the planet its ring belongs to.
                body.pulledByGravity = false;
                string s = i % 2 == 1 ? "longplatform" : "platform";
                Sprite render = new Sprite(
                    s,
                    e);
                render.rotatesWithParent = true;
                render.rotatesAlignedWithZero = false;
                // The Sprite is parented and its texture loaded right away, since the Ent goes
                // straight to Game.addEnt.
                render.setParent(e);
                render.textureAssetName = s;
                render.loadAssets();
                StaticMotion motion = new StaticMotion(e, "planet");
                e.addSystem(body);
                e.addSystem(render);
                e.addSystem(motion);
                Game.addEnt(e);
            }
            // Second ring.
            for (int i = 0; i < 18; i++)
            {
                Ent e = new Ent();
                // The second ring uses groups of three starting at pi/4, with base radius 5; angle
                // covers 9/16 of a turn over the 18 platforms, offset by the second planet's
                // position.
                float degree = (float)(Math.PI / 4 + Math.Floor(i / 3.0f) * Math.PI / 3 / (16.0/9.0));
                float angle = (float)((float)(Math.PI / 4) + (i / 18.0f) * Math.PI * 2.0 / (16.0 / 9.0));
                float distToP = (float)Math.Abs(1.0f / Math.Cos(degree - angle));
                if (float.IsInfinity(distToP) || distToP > 100)
                {
                    distToP = 1;
                }
                PhysBody body = new PhysBody(e,
                    Helpers.polarToRectangular(
                        angle,
                        (float)(distToP * (5 + (Math.Floor(i / 1.5f) / 3.0f)))) + Game.Planets[1].getBody().getPosition(),
                    (float)(75.0f * (1 + (i % 2)) / 200.0f),//width
                    6.0f / 36.0f,//height
                    1000000,
                    (float)(Math.PI / 2 + degree),
                    0.75f);
                body.pulledByGravity = false;
                string s = i % 2 == 1 ? "longplatform" : "platform";
                Sprite render = new Sprite(
                    s,
                    e);
                render.rotatesWithParent = true;
                render.rotatesAlignedWithZero = false;
                render.setParent(e);
                render.textureAssetName = s;
                render.loadAssets();
                StaticMotion motion = new StaticMotion(e, "planet2");
                e.addSystem(body);
                e.addSystem(render);
                e.addSystem(motion);
                Game.addEnt(e);
            }
            // Third ring.
            for (int i = 0; i < 18; i++)
            {
                Ent e = new Ent();
                // The third ring repeats the second with a 5pi/4 start around the third planet;
                // Game.Planets must hold at least three planets before this runs.
                float degree = (float)(5 * Math.PI / 4 + Math.Floor(i / 3.0f) * Math.PI / 3 / (16.0 / 9.0));
                float angle = (float)((5 * Math.PI / 4) + (i / 18.0f) * Math.PI * 2.0 / (16.0 / 9.0));
                float distToP = (float)Math.Abs(1.0f / Math.Cos(degree - angle));
                if (float.IsInfinity(distToP) || distToP > 100)
                {
                    distToP = 1;
                }
                PhysBody body = new PhysBody(e,
                    Helpers.polarToRectangular(
                        angle,
                        (float)(distToP * (5 + (Math.Floor(i / 1.5f) / 3.0f)))) + Game.Planets[2].getBody().getPosition(), 
                    (float)(75.0f * (1 + (i % 2)) / 200.0f),//width
                    6.0f / 36.0f,//height
                    1000000,
                    (float)(Math.PI / 2 + degree),
                    0.75f);
                body.pulledByGravity = false;
                string s = i % 2 == 1 ? "longplatform" : "platform";
                Sprite render = new Sprite(
                    s,
                    e);
                render.rotatesWithParent = true;
                render.rotatesAlignedWithZero = false;
                render.setParent(e);
                render.textureAssetName = s;
                render.loadAssets();
                StaticMotion motion = new StaticMotion(e, "planet3");
                e.addSystem(body);
                e.addSystem(render);
                e.addSystem(motion);
                Game.addEnt(e);
            }
        }
    }
}
