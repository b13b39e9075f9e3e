/*
 * Checks the state and level the game starts in, the configuration files written and read when
 * none exist, and the main menu as driven by the arrow keys and Enter. Menu helpers read the
 * private button array to find the selected index, leave the level for the menu with Escape, and
 * tap Down until a given button is selected before pressing Enter. Files changed by a test are
 * written back in a finally block, and the menu test ends in a running game again for the tests
 * that share the fixture.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Moonwalk.Levels;
using TomShane.Neoforce.Controls;
using Xunit;

namespace Moonwalk.Tests
{
    [Collection("Game")]
    public class StartupTests
    {
        /// <summary>
        /// The defaults file: read before the test and written back afterwards if it existed.
        /// </summary>
        private const string DefaultConfig = "C:\\Moonwalk\\defaultconfig.xml";
        private readonly GameFixture f;

        public StartupTests(GameFixture f)
        {
            this.f = f;
        }

        [Fact]
        public void TheGameStartsInItsStartupStateWithLevel1Loaded()
        {
            // Recorded by the fixture when the game first started, not read now.
            Assert.IsType<StartupState>(f.FirstState);
            Assert.Equal("Level1", f.FirstLevel);
        }

        [Fact]
        public void AtTheFirstStartBothConfigurationFilesAreWrittenAndReadBack()
        {
            f.Run(() =>
            {
                // Saved so the finally block can put the current configuration back.
                string current = File.ReadAllText(GameFixture.CurrentConfig);
                string defaults = File.Exists(DefaultConfig) ? File.ReadAllText(DefaultConfig) : null;
                try
                {
                    File.Delete(GameFixture.CurrentConfig);
                    File.Delete(DefaultConfig);
                    // With both files gone, loading writes the default configuration to both paths
                    // and returns it.
                    Configuration loaded = Game.fileSystem.loadConfiguration(GameFixture.CurrentConfig);
                    // Once read, the file is free for APPLY to write.
                    new FileStream(GameFixture.CurrentConfig, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

                    Assert.True(File.Exists(DefaultConfig));
                    Configuration written = Game.fileSystem.loadConfiguration(DefaultConfig);
                    foreach (Configuration c in new[] { loaded, written })
                    {
                        Assert.False(c.bloomOn);
                        Assert.False(c.fullscreen);
                        Assert.True(c.scrollingBackgroundOn);
                        Assert.Equal(0.5f, c.SFXVolume);
                        Assert.Equal(0.5f, c.MusicVolume);
                        Assert.Equal(0.5f, c.VoiceVolume);
                        // The screen size written must match the one the running game uses.
                        Assert.Equal(Game.config.screenSize, c.screenSize);
                    }
                }
                finally
                {
                    File.WriteAllText(GameFixture.CurrentConfig, current);
                    if (defaults != null)
                        File.WriteAllText(DefaultConfig, defaults);
                }
            });
        }

        private static int selected(MainMenuState menu)
        {
            // The buttons array is private to MainMenuState, so it is read by reflection.
            MenuButton[] buttons = (MenuButton[])typeof(MainMenuState)
                .GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            // FindIndex gives -1 when no button is selected.
            return Array.FindIndex(buttons, b => b.isSelected());
        }

        /// <summary>Escape leaves the level for the menu, whose buttons wait two seconds.</summary>
        private MainMenuState toTheMenu()
        {
            MainMenuState menu = null;
            f.Tap(Keys.Escape);
            f.Run(() => menu = (MainMenuState)Game.gameStates.CurrentState);
            f.Frames(125);
            return menu;
        }

        private void select(MainMenuState menu, int button)
        {
            int at = 0;
            f.Run(() => at = selected(menu));
            // Down moves one button and wraps from 3 to 0, so from 2 to button 1 the taps go 2, 3,
            // 0, 1: three taps.
            for (; at != button; at = (at + 1) % 4)
                f.Tap(Keys.Down);
            f.Run(() => Assert.Equal(button, selected(menu)));
            f.Tap(Keys.Enter);
        }

        [Fact]
        public void TheMenuWrapsItsSelectionAndResumesStartsAnewOpensOptionsAndQuits()
        {
            f.Play(3);
            Level level3 = null;
            f.Run(() => level3 = Level.currentLevel);
            MainMenuState menu = toTheMenu();

            // Down wraps from the bottom to the top, Up from the top to the bottom.
            int start = 0;
            f.Run(() => start = selected(menu));
            // 4 - start taps reach the top again; from 1 the taps go 2, 3, 0.
            for (int i = start; i < 4; i++)
                f.Tap(Keys.Down);
            f.Run(() => Assert.Equal(0, selected(menu)));
            f.Tap(Keys.Up);
            f.Run(() => Assert.Equal(3, selected(menu)));

            Window before = null;
            f.Run(() => before = GameFixture.OptionsWindow());
            // Button 3 opens the options window.
            select(menu, 3);
            f.Run(() =>
            {
                Assert.NotSame(before, GameFixture.OptionsWindow());
                before = GameFixture.OptionsWindow();
                before.Close();
            });
            // Once closed, the options open again.
            f.Frames(1);
            f.Tap(Keys.Enter);
            f.Run(() =>
            {
                Assert.NotSame(before, GameFixture.OptionsWindow());
                GameFixture.OptionsWindow().Close();
            });

            // Button 1 resumes the same level instance, unpaused.
            select(menu, 1);
            f.Run(() =>
            {
                Assert.IsType<RunningState>(Game.gameStates.CurrentState);
                Assert.Same(level3, Level.currentLevel);
                Assert.False(Game.paused);
            });

            menu = toTheMenu();
            // Button 0 starts again from Level1.
            select(menu, 0);
            f.Run(() =>
            {
                Assert.IsType<RunningState>(Game.gameStates.CurrentState);
                Assert.IsType<Level1>(Level.currentLevel);
            });

            menu = toTheMenu();
            bool exiting = false;
            // Cancelling the exit keeps the test host's game running while still showing that
            // quitting was asked for.
            EventHandler<ExitingEventArgs> asked = (sender, e) => { exiting = true; e.Cancel = true; };
            f.Run(() => f.Game.Exiting += asked);
            try
            {
                // Button 2 asks the game to exit.
                select(menu, 2);
                Assert.True(exiting);
            }
            finally
            {
                // The handler is removed and the game put back into a running state for the tests
                // that follow.
                f.Run(() => f.Game.Exiting -= asked);
                f.EnterRunning();
            }
        }
    }
}
