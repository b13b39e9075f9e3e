using System;
using System.Collections.Generic;
using Box2DX.Dynamics;
using Box2DX.Collision;
using Microsoft.Xna.Framework.Graphics;
using Box2DX.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Moonwalk.Info;
using Math = System.Math;

namespace Moonwalk.Levels
{
    class Level
    {
        public bool isDead = false;
        public static Level currentLevel { get; private set; }
        /// <summary>
        /// Number of the level now loaded; 0 means none, and nextLevel raises it before choosing.
        /// </summary>
        private static int currentLevelID = 0;

        /// <summary>
        /// Get the next level (loads it unless statically loaded)
        /// </summary>
        /// <returns></returns>
        public static Level nextLevel()
        {
            // The loading timer restarts so the "Loading..." label shows again for each new level.
            currentLevelID += 1;
            fakeLoadingTimer.reset();

            
            switch (currentLevelID)
            {

                case 1:
                    currentLevel = new Level1();
                    currentLevel.initialize();
                    return currentLevel;
                case 2:
                    currentLevel = new Level2();
                    currentLevel.initialize();
                    return currentLevel;
                case 3:
                    currentLevel = new Level3();
                    currentLevel.initialize();
                    return currentLevel;
                case 4:
                    currentLevel = new Level4();
                    currentLevel.initialize();
                    return currentLevel;
                case 5:
                    currentLevel = new Level5();
                    currentLevel.initialize();
                    return currentLevel;
                case 6:
                    currentLevel = new SunBoss();
                    currentLevel.initialize();
                    return currentLevel;
                case 7:
                    currentLevel = new Credits();
                    currentLevel.initialize();
                    return currentLevel;
                // Any number past Credits (7) wraps back to Level1.
                default:
                    currentLevelID = 1;
                    currentLevel = new Level1(); 
                    currentLevel.initialize();
                    return currentLevel;
                
            }
        }

        public static Level restartGame()
        {
            // Set to 0 so nextLevel steps to 1.
            currentLevelID = 0;
            return nextLevel();
        }

        public static Level reloadLevel()
        {
            // Goes back one so nextLevel builds the same level again as a fresh object with a new
            // initialize.
            currentLevelID -= 1;
            return nextLevel();
        }

        /// <summary>
        /// Five seconds during which render shows "Loading...".
        /// </summary>
        public static Timer fakeLoadingTimer = new Timer(5f, TimerType.Seconds);
        //level properties start here

        /// <summary>
        /// Each level will have a specific map to define the start of the level. The Update function will specify 
        /// win/lose conditions
        /// </summary>
        public Map map { get; protected set; }


        /// <summary>
        /// Be sure to initialize all general properties for the level here, including loading the map into the world
        /// </summary>
        public virtual void initialize()
        {
            //if our mapEditor exists, reinitialize the collection of files.
            if (Game.mapEditor != null) { Game.mapEditor.reinit(); }
        }

        /// <summary>
        /// OnCollectible's collect is overridden to call this method when no other function is specified.
        /// This allows different levels to specify behavior when an item of interest is collected.
        /// If the level wishes to keep track of an item, override this function and specify behavior. Note that
        /// the sound is already played and the item is already removed when this function is called.
        /// </summary>
        /// <param name="item"></param>
        public virtual void itemCollected(Collectable item)
        {
        }

        /// <summary>
        /// The default name is the level number.
        /// </summary>
        public virtual string getName() { return currentLevelID .ToString(); }
        public virtual void update(GameTime t) {
            //the fake loading timer allows the level to render a label
            fakeLoadingTimer.increment(t);
            // A dead level reloads itself; the reload replaces currentLevel, and this object takes
            // no further part.
            if (isDead)
            {
                reloadLevel();
            }
        }

        public virtual void render(GameTime t) {
            if (!fakeLoadingTimer.hasTriggered())
            {
                SimpleGraphics.flashMessage(fakeLoadingTimer, t, "Loading...");
            }
        }
        public virtual void loadAssets() { }
    }
    class TestLevel : Level
    {
        public Ent theShip;
        public Ent thePart;
        public Ent player2;
        public bool levelWon = false;
        public bool partCollected = false;
        /// <summary>
        /// Clears all global ent and planet collections before loading, so nothing from the
        /// previous level remains.
        /// </summary>
        public override void initialize()
        {
            Game.Planets = new List<Ent>();
            Game.Ents = new Dictionary<int, Ent>();
            Game.entsForAddition = new List<Ent>();
            Game.entsForRemoval = new List<Ent>();
            map = Game.fileSystem.loadMap("Maps/testmap.xml");
            
            map.Load();

            // Game.Player is expected to exist once the map has loaded.
            Game.cameraController.setTarget(Game.Player);
            generateDebugPlats();
            
            base.initialize();
            loadAssets();
        }

        public override void loadAssets()
        {
            #region jumppad
            //This, quite simply, is how we build ents and add them to the world.
            Ent jumppad = new Ent("Jump Pad");
            PhysBody me = new PhysBody(jumppad);
            me.makeSensor(new Vector2(-7f, -7f), 1f);
            // Zero mass keeps the pad from being moved by physics.
            me.setMass(0, 0);
            jumppad.addSystem(me);
            //Now Sprite system
            Sprite mySprite = new Sprite("jumppad", jumppad);
            jumppad.addSystem(mySprite);
            //StaticMotion means it will stay locked to "planet" and won't get physics updates
            StaticMotion sm = new StaticMotion(jumppad, "planet");
            jumppad.addSystem(sm);
            // The force points up and to the left at the pad.
            ForceField forceMe = new ForceField(jumppad, new Vector2(-4000, -4000), 0.75f);
            jumppad.addSystem(forceMe);
            //this is how you add new ents to the world
            Game.addEnt(jumppad);
            #endregion

            #region ship
            Ent theShip = new Ent("Ship");
            PhysBody them = new PhysBody(theShip);
            them.makeSensor(new Vector2(-6f, -9f), .1f);
            them.setMass(0, 0);
            theShip.addSystem(them);
            Sprite theirSprite = new Sprite("ship", theShip);
            theShip.addSystem(theirSprite);
            StaticMotion theirMotion = new StaticMotion(theShip, "planet");
            theShip.addSystem(theirMotion);
            Game.addEnt(theShip);
            #endregion

            #region part

            Ent thePart = new Ent("Part");
            Sprite partSprite = new Sprite("part");
            partSprite.rotatesWithParent = true;
            partSprite.setParent(thePart);
            partSprite.textureAssetName = "part";
            PhysBody thatBody = new PhysBody(thePart, new Vector2(7, 7), 0.0f, 1f);
            thatBody.lastPosition = new Vector2(7, 7);
            // Unlike the sensors above, this body is also added to the physics world here.
            Game.physics.Add(thatBody);

            thePart.addSystem(thatBody);
            thePart.addSystem(partSprite);

            List<string> collectibles = new List<string>();
            collectibles.Add("Part");
            Collectable theCollectable = new Collectable(thePart, collectibles, Game.contentManager.Load<SoundEffect>("plink"));
            theCollectable.soundAsset = "plink";
            thePart.addSystem(theCollectable);

            Game.addEnt(thePart);
            

            #endregion
            
            // Flushes pending additions so the name lookups below find the ents just added.
            Game.add_remove_ents();
                        
            // The local theShip and thePart above hide the fields, so the fields are filled from
            // these lookups.
            List<Ent> shipEnt = Game.getEntsWithName("Ship");
            if (shipEnt.Count > 0){
                this.theShip = shipEnt[0];
            } else {
                throw new Exception("Test level needs an Ent named Ship");
            }

            List<Ent> partEnt = Game.getEntsWithName("Part");
            if (partEnt.Count > 0)
            {
                this.thePart = partEnt[0];
            }
            else
            {
                throw new Exception("Test level needs an Ent named Part");
            }
            // The interact system is added to the player on every load of this level.
            PlayerInteract pi = new PlayerInteract(Game.Player, KeyMap.Interact, 70000f);
            Game.Player.addSystem(pi);
            
            #region enemy playertemplate
            Ent enemyEnt = new Ent("friendlyAlien");
            Sprite enemySprite = new Sprite("playertemplate", enemyEnt);
            PhysBody enemyBody = new PhysBody(enemyEnt,new Vector2(-100,-100),0.25f,150);
            List<string> enemyDialog = new List<string>();
            enemyDialog.Add("Foo bar foo bar foo.");
            enemyDialog.Add("Baz quz baz quz baz.");
            List<string> enemyAvatars = new List<string>();
            enemyAvatars.Add("playertemplate");
            enemyAvatars.Add("enemy");
            Talkable enemyTalkable = new Talkable(enemyEnt, enemyDialog, enemyAvatars);
            enemyEnt.addSystem(enemyTalkable);
            Game.physics.Add(enemyBody);
            enemyEnt.addSystem(enemyBody);
            enemyEnt.addSystem(enemySprite);
            enemyBody.setPosition(new Vector2(10,-10));
            
            Game.addEnt(enemyEnt);
            #endregion
        
        }
        public void generateDebugPlats()
        {
            //This, quite simply, is how we build ents and add them to the world.
            for (int i = 0; i < 12; i++)
            {
                Ent jumppad = new Ent();
                float angle = (float)(Helpers.generator.NextDouble() * Math.PI * 2.0);
                // Random angle with radius 11 or 12 (Next excludes 13). Even pads circle the
                // origin; odd pads are offset by the position of Planets[1], so the map needs at
                // least two planets. The angle plus pi/2 makes each pad tangent to its circle.
                PhysBody me = new PhysBody(jumppad, Helpers.polarToRectangular(angle, Helpers.generator.Next(11, 13)) + (i % 2) * Game.Planets[1].getBody().getPosition(), 0.75f, .25f, 1000, Helpers.QUARTERROTATION + angle, .4f);
                Sprite mySprite = new Sprite("jumppad", jumppad);
                
                mySprite.rotatesWithParent = true;
                mySprite.rotatesAlignedWithZero = false;
                mySprite.setParent(jumppad);
                //Now Sprite system
                mySprite.textureAssetName = "jumppad";
                // Odd pads follow "moon" and even pads follow "planet", matching the offsets
                // above.
                StaticMotion sm = new StaticMotion(jumppad, i % 2 > 0 ? "moon" : "planet");
                jumppad.addSystem(me);
                jumppad.addSystem(mySprite);
                jumppad.addSystem(sm);
                //this is how you add new ents to the world
                Game.addEnt(jumppad);
            }
        }

        public override void update(Microsoft.Xna.Framework.GameTime t)
        {
            base.update(t);
            // The level is won by touching the ship after the part is collected.
            if (partCollected)
            {
                List<Body> forTheShip = Game.physics.collisionsOf(theShip.getBody());
                foreach (Body b in forTheShip)
                {
                    // Assumes every body touching the ship has an Ent as user data; a null here
                    // throws.
                    if (((Ent)(b.GetUserData())).Equals(Game.Player))
                    {
                        levelWon = true;
                        break;
                    }
                }
            }
            if (levelWon)
            {
                // The next level is loaded and replaces currentLevel.
                Level.nextLevel();
            }
        }

        public override void itemCollected(Collectable item)
        {
            base.itemCollected(item);
            // Only the part this level created sets the flag.
            if (item.getParent().Equals(this.thePart))
            {
                this.partCollected = true;
            }
        }
    }
}
