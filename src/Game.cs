/*
 * Game holds the program's shared state in static fields and runs each frame through a finite
 * state machine of startup, main menu and running states. The constructor builds input, sound and
 * file IO and loads the configuration. Initialize then builds the GUI manager, map editor, state
 * machine, bloom and options, and LoadContent creates the sprite batch, physics, camera and first
 * level. Entities live in the Ents dictionary keyed by ID. addEnt and removeEnt only queue
 * changes, which add_remove_ents applies later, so update_ents and render_ents can loop over the
 * dictionary while entities ask for changes. Systems can defer themselves so they draw after every
 * entity.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Box2DX.Common;
using Box2DX.Collision;
using Box2DX.Dynamics;

using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;

using Moonwalk;
using Moonwalk.Info;
using Moonwalk.Levels;

using TomShane.Neoforce.Controls;

namespace Moonwalk
{
    public class Game : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// These statics are reached from other classes as Game.name, so each must be assigned in
        /// the constructor, Initialize or LoadContent before a state that reads it runs.
        /// </summary>
        public static GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;
        public static PhysicsManager physics;
        public static ContentManager contentManager;
        public static Boolean paused = false;
        public static ParticleEffectManager pfxManager;
        public static Random rand = new Random();
        /// <summary>
        /// Live entities keyed by ID. A level's initialize replaces this dictionary and both queues
        /// below with new, empty instances.
        /// </summary>
        public static Dictionary<int, Ent> Ents; 
        /// <summary>
        /// Entities waiting to join Ents; add_remove_ents applies and clears this list.
        /// </summary>
        public static List<Ent> entsForAddition;
        /// <summary>
        /// Entities waiting to leave Ents; add_remove_ents applies these before the additions.
        /// </summary>
        public static List<Ent> entsForRemoval;
        /// <summary>
        /// Camera view matrix, recomputed on each running-state update and passed as the sprite
        /// batch transform when entities are drawn.
        /// </summary>
        public static Matrix transform;

        public static Ent Player;
        /// <summary>
        /// Planet entities searched by closestPlanetTo. removeEnt drops an entity from this list at
        /// once, not through the queue.
        /// </summary>
        public static List<Ent> Planets;
        public static List<int> deadEnts = new List<int>();

        /// <summary>
        /// Systems that asked to draw after all entities; render_ents empties it at the end of each
        /// call.
        /// </summary>
        public static List<system> defferedRenderees = new List<system>();

        public static XNA2dCamera camera;
        public static CameraController cameraController;
        public static Input input;
        public static SoundManager soundManager;
        public static GoalManager goalManager;
        public static ScrollingBackground scrollingBackground;
        public static IO fileSystem;
        public static BloomComponent bloom;
        public static BloomSettings bloomSettings;
        public static Map currentMap;
        public static MapEditor mapEditor;
        public static Manager guiManager;

        public static FiniteStateMachine gameStates;

        public static DialogTextDisplay testDisplay;

        public static Configuration config;

        public static Options options;
        
        public static String exceptionstring;

        /// <summary>
        /// Runs before Initialize, so input, sound, the file system and the configuration exist
        /// before any component or state is built.
        /// </summary>
        public Game()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            
            contentManager = Content;
            
            input       = new Input();
            soundManager = new SoundManager();
            fileSystem = new IO();
            // The configuration is read from an absolute path on the local drive, and Init is
            // called on the result at once.
            config = fileSystem.loadConfiguration("C:\\Moonwalk\\currentconfig.xml");
            config.Init();
        }

        /// <summary>
        /// goalManager is created before base.Initialize. The later steps set graphics preferences,
        /// which only take effect at the next ApplyChanges.
        /// </summary>
        protected override void Initialize()
        {
            goalManager = new GoalManager();
            base.Initialize();
            // Setup antialiasing
            graphics.PreferMultiSampling = true;
            graphics.ApplyChanges();
            graphics.ApplyChanges();

            // Back-buffer size and fullscreen are only recorded here; they are applied by the
            // height nudge after the GUI manager is initialized.
            graphics.PreferredBackBufferHeight = GameInfo.SCREENY;
            graphics.PreferredBackBufferWidth = GameInfo.SCREENX;

            graphics.IsFullScreen = GameInfo.fullscreen;
            pfxManager = new ParticleEffectManager();

            guiManager = new Manager(this, graphics);
            guiManager.SetSkin("Default");
            guiManager.Initialize();
            guiManager.Visible = true;
            guiManager.Enabled = true;
            // Grows the back buffer height by one pixel and applies, then restores it and applies
            // again. This resets the device twice at the preferred size after the GUI manager is
            // set up.
            graphics.PreferredBackBufferHeight = graphics.PreferredBackBufferHeight + 1;
            graphics.ApplyChanges();
            graphics.PreferredBackBufferHeight = graphics.PreferredBackBufferHeight-1;
            graphics.ApplyChanges();
            mapEditor = new MapEditor(guiManager, new IO());
            // Wires startup to menu, menu to running and running back to menu. The machine starts
            // in startupState.
            List<Transition> transitions = new List<Transition>();
            StartupState startupState = new StartupState();
            MainMenuState mainMenuState = new MainMenuState();
            RunningState runningState = new RunningState();
            transitions.Add(new StartupToMenuTransition(startupState,mainMenuState));
            transitions.Add(new MenuTransition(mainMenuState,runningState));
            transitions.Add(new GameToMenuTransition(runningState,mainMenuState));
            gameStates = new FiniteStateMachine(startupState, transitions);
            bloom = new BloomComponent(this);
            bloomSettings = new BloomSettings(" ", .6f, 10f, .4f, 1.0f, .9f, 1.0f);
            // Settings are assigned before bloom.Initialize is called by hand.
            bloom.Settings = bloomSettings;
            bloom.Initialize();

            options = new Options();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            physics = new PhysicsManager(new Vector2(50000, 50000));
            camera = new XNA2dCamera(this);
            cameraController = new CameraController(camera, 50.0f / 1000, new Vector2(0, 0));
            // The first level is loaded last, after the sprite batch, physics, camera and camera
            // controller exist.
            Level.nextLevel();
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // The active state updates first, then the options overlay, then the base components.
            gameStates.update(gameTime);
            options.update(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// Loops over Ents directly, so an entity's update must use addEnt or removeEnt rather than
        /// changing the dictionary.
        /// </summary>
        public static void update_ents(GameTime gameTime)
        {
            foreach (Ent e in Ents.Values)
            {
                e.update(gameTime);
            }
        }

        /// <summary>
        /// Removals are applied before additions, so an entity queued for both in one frame ends up
        /// present. An ID already in Ents is skipped, so queuing the same entity twice adds it
        /// once.
        /// </summary>
        public static void add_remove_ents()
        {
            foreach (Ent e in entsForRemoval) {
                Ents.Remove(e.ID);
            }
            foreach (Ent e in entsForAddition) {
                if (!Ents.ContainsKey(e.ID)) {
                    Ents.Add(e.ID, e);
                    // Only entities with a PhysBody that is pulled by gravity and not yet listed
                    // are registered with physics. Sensor bodies with pulledByGravity false stay
                    // out of the list.
                    if(e.hasSystem("PhysBody") && e.getBody().pulledByGravity && !physics.getBodes().Contains(e.getBody())) {
                            physics.add(e.getBody());
                    }
                }
            }
            entsForAddition.Clear();
            entsForRemoval.Clear();
        }

        /// <summary>
        /// Needs at least one planet with a GravityField. Each cell starts at a random angle and a
        /// radius from Next(11, 14), so 11, 12 or 13 units from the origin.
        /// </summary>
        public void genereateDebugFuels() {
            // Generate a large number of fuel cells for debug purposes
            for (int i = 0; i < 100; i++)
            {
                Ent e = new Ent();
                Sprite s = new Sprite("littleblock");
                s.rotatesWithParent = true;
                s.setParent(e);
                s.textureAssetName = "littleblock";
                PhysBody b = new PhysBody(e, Helpers.polarToRectangular((float)(Helpers.generator.NextDouble() * Math.PI * 2.0), Helpers.generator.Next(11, 14)), .1f, 0.0f);
                b.lastPosition = new Vector2(10, 100);
                // The body is added to physics directly here, so add_remove_ents finds it already
                // listed and skips it.
                physics.Add(b);
                StaticMotion sm = new StaticMotion(e, Planets.ElementAt(0).name);
                e.addSystem(b);
                e.addSystem(s);
                e.addSystem(sm);
                List<string> par = new List<string>();
                par.Add("Fuel");
                par.Add("1.0");
                Collectable u = new Collectable(e, par, Content.Load<SoundEffect>("plink"));
                u.soundAsset = "plink";
                e.addSystem(u);
                addEnt(e);

                GravityField f = (GravityField) Planets.ElementAt(0).getSystem("GravityField");
                // Pushes each cell with the first planet's circular-orbit force at the cell's
                // current distance from the origin.
                b.applyForce(f.circularOrbit(e, true, b.getBody().GetPosition().Length()));
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            // The screen is cleared first. The state draws, the options overlay draws over it, and
            // bloom runs on the finished frame.
            gameStates.render(gameTime);
            options.render(gameTime);

            if(GameInfo.BLOOM_ACTIVE)
                bloom.Draw(gameTime);

            base.Draw(gameTime);

        }

        /// <summary>
        /// Linear scan that returns a new list each call; it is empty when no entity has that name.
        /// </summary>
        public static List<Ent> getEntsWithName(String name)
        {
            List<Ent> ret = new List<Ent>();
            foreach (Ent e in Ents.Values)
            {
                if (e.name == name)
                    ret.Add(e);
            }
            return ret;
        }

        public static void quit()
        {
            // Goes through the instance held by Program.game, so static code can end the program.
            Program.game.Exit();
        }

        public static void deferRenderingOf(system s)
        {
            defferedRenderees.Add(s);
        }

        /// <summary>
        /// Deferred systems draw after every entity, in the order they were queued, inside the
        /// sprite batch the caller began. The list is then cleared, so a system must defer itself
        /// again each frame. Deferring during the first loop works, but adding during the second
        /// loop would break the List enumeration.
        /// </summary>
        public static void render_ents(GameTime gameTime)
        {
            foreach (Ent e in Ents.Values)
            {
                e.render(gameTime);
            }
            foreach (system s in defferedRenderees)
            {
                s.render(gameTime);
            }
            defferedRenderees.Clear();
        }

        public static void addEnt(Ent e)
        {
            entsForAddition.Add(e);
        }

        public static void removeEnt(Ent e)
        {
            entsForRemoval.Add(e);
            // The entity leaves Planets at once, so closestPlanetTo stops returning it this frame
            // even though it stays in Ents until add_remove_ents.
            if(Planets.Contains(e)) Planets.Remove(e);
        }

        /// <summary>
        /// Distance is measured from the planet's surface: centre distance minus the sweep radius
        /// of the shape from GetShapeList. Example: entity at (10,0), planet at the origin with
        /// radius 6, giving 4. Returns null when Planets is empty.
        /// </summary>
        public static Ent closestPlanetTo(Ent e)
        {
            float shortestDistance = float.MaxValue;
            Ent ret = null;
            for (int i = 0; i < Planets.Count; i++)
            {
                Ent t = Planets.ElementAt(i);
                float distance = (e.getBody().lastPosition - t.getBody().lastPosition).Length() - t.getBody().getBody().GetShapeList().GetSweepRadius();
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    ret = t;
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses the same surface distance as closestPlanetTo, skipping sensor bodies and e itself.
        /// Returns null when nothing qualifies.
        /// </summary>
        public static Ent closestEntTo(Ent e)
        {
            float shortestDistance = float.MaxValue;
            Ent ret = null;
            foreach (Ent t in Ents.Values)
            {
                if (t.getBody().isSensor || t == e)
                    continue;
                float distance = (e.getBody().lastPosition - t.getBody().lastPosition).Length() - t.getBody().getBody().GetShapeList().GetSweepRadius();
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    ret = t;
                }
            }
            return ret;
        }



        public static PhysicsManager getPhysics()
        {
            return physics;
        }
    }
}
