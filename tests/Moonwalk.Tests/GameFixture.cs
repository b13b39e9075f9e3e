using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Moonwalk.Tests
{
    /// <summary>
    /// Starts the real game once, as Program.Main does, and runs every step of it on one thread,
    /// the thread that owns its window and GL context. Tests hand their work in through Run.
    /// </summary>
    public class GameFixture : IDisposable
    {
        /// <summary>The configuration file the game reads at its start and APPLY writes.</summary>
        public const string CurrentConfig = "C:\\Moonwalk\\currentconfig.xml";
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;
        public Game Game;
        /// <summary>The state and level the game is in after its first frame.</summary>
        public State FirstState;
        public string FirstLevel;

        public GameFixture()
        {
            thread = new Thread(() =>
            {
                foreach (Action a in work.GetConsumingEnumerable())
                    a();
            });
            thread.Start();
            Run(() =>
            {
                Game = new Game();
                Program.game = Game;
                Game.RunOneFrame();
                FirstState = Game.gameStates.CurrentState;
                FirstLevel = Levels.Level.currentLevel.GetType().Name;
            });
        }

        /// <summary>Puts the game into its running state, as the menu's New Game does.</summary>
        public void EnterRunning()
        {
            Run(() =>
            {
                foreach (State s in Game.gameStates.TransitionTable.Keys)
                    if (s is RunningState)
                        Game.gameStates.CurrentState = s;
                Game.gameStates.CurrentState.enter(null);
            });
        }

        /// <summary>Runs the action on the game's thread and waits for it.</summary>
        public void Run(Action action)
        {
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { failure = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null)
                throw new Exception("On the game thread: " + failure.Message, failure);
        }

        /// <summary>Runs whole frames of the game loop (Update and Draw).</summary>
        public void Frames(int count)
        {
            Run(() =>
            {
                for (int i = 0; i < count; i++)
                    Game.RunOneFrame();
            });
        }

        /// <summary>
        /// Loads level n (1 is Level1, 7 Credits) the way the game moves on, and runs it.
        /// </summary>
        public void Play(int n)
        {
            Run(() =>
            {
                Levels.Level.restartGame();
                for (int i = 1; i < n; i++)
                    Levels.Level.nextLevel();
            });
            EnterRunning();
        }

        /// <summary>
        /// Holds a key down or lets it go in the list of held keys that SDL's key events fill and
        /// Keyboard.GetState reads.
        /// </summary>
        public void Hold(Keys key, bool down)
        {
            Run(() =>
            {
                List<Keys> held = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                if (down)
                    held.Add(key);
                else
                    held.Remove(key);
            });
        }

        /// <summary>The window the options last popped up, or null.</summary>
        public static TomShane.Neoforce.Controls.Window OptionsWindow()
        {
            return (TomShane.Neoforce.Controls.Window)typeof(Options)
                .GetField("optionsWindow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game.options);
        }

        /// <summary>Holds a key for a frame, then lets it go for a frame.</summary>
        public void Tap(Keys key)
        {
            Hold(key, true);
            Frames(1);
            Hold(key, false);
            Frames(1);
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
