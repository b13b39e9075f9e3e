/*
 * Exercises the options window through its private fields and button handlers, reached by
 * reflection on the game thread: APPLY must write the chosen settings to the current configuration
 * file and apply volumes and bloom at once, while DEFAULT only fills the controls. Both tests open
 * the window with popupOptions and close it themselves so the game is not left paused.
 */
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Moonwalk.Info;
using TomShane.Neoforce.Controls;
using Xunit;

namespace Moonwalk.Tests
{
    /// <summary>
    /// The options window through its own handlers, as its APPLY and DEFAULT buttons call them.
    /// </summary>
    [Collection("Game")]
    public class OptionsTests
    {
        private readonly GameFixture f;

        public OptionsTests(GameFixture f)
        {
            this.f = f;
        }

        private static T Field<T>(Options o, string name)
        {
            return (T)typeof(Options).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private static void Press(Options o, string handler)
        {
            typeof(Options).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(o, new object[] { null, null });
        }

        [Fact]
        public void ApplySavesTheChosenSettingsAndClosingUnpauses()
        {
            f.Run(() =>
            {
                // The original configuration is written back to the file and reinstated in
                // finally, because APPLY overwrites the file that the game reads at its start.
                Configuration original = Game.config;
                try
                {
                    Options o = Game.options;
                    o.popupOptions();
                    Assert.True(Game.paused);
                    Field<CheckBox>(o, "bloom").Checked = !original.bloomOn;
                    Field<SpinBox>(o, "SFXVolume").Text = "0.3";
                    // A cleared box keeps its volume.
                    Field<SpinBox>(o, "musicVolume").Text = "";
                    Field<ComboBox>(o, "resolutions").Text = "800 x 600";
                    Press(o, "applyChanges_MousePress");

                    // The file is read back to check what APPLY wrote.
                    Configuration saved = Game.fileSystem.loadConfiguration(GameFixture.CurrentConfig);
                    Assert.Equal(!original.bloomOn, saved.bloomOn);
                    Assert.Equal(0.3f, saved.SFXVolume);
                    Assert.Equal(original.MusicVolume, saved.MusicVolume);
                    Assert.Equal(new Vector2(800, 600), saved.screenSize);
                    // Volumes and bloom apply at once; the screen size waits for a restart.
                    Assert.Equal(0.3f, GameInfo.SFXVOLUME);
                    Assert.Equal(!original.bloomOn, GameInfo.BLOOM_ACTIVE);
                    Assert.Equal(original.screenSize, Game.config.screenSize);

                    GameFixture.OptionsWindow().Close();
                    // Closing the window must undo the pause that popupOptions set.
                    Assert.False(Game.paused);
                }
                finally
                {
                    Game.fileSystem.SaveConfiguration(original, GameFixture.CurrentConfig);
                    original.Init();
                    Game.config = original;
                }
            });
        }

        [Fact]
        public void DefaultFillsTheBoxesFromTheDefaultsFileAndSavesNothing()
        {
            f.Run(() =>
            {
                // The file's text is kept to show that DEFAULT writes nothing.
                string before = File.ReadAllText(GameFixture.CurrentConfig);
                Options o = Game.options;
                o.popupOptions();
                Field<SpinBox>(o, "SFXVolume").Text = "0.9";
                Field<CheckBox>(o, "bloom").Checked = true;
                Field<CheckBox>(o, "background").Checked = false;
                Press(o, "defaults_MousePress");

                // Whatever the boxes held, the expected defaults are 0.5 for every volume, bloom
                // off and the background on.
                Assert.Equal("0.5", Field<SpinBox>(o, "SFXVolume").Text);
                Assert.Equal("0.5", Field<SpinBox>(o, "musicVolume").Text);
                Assert.Equal("0.5", Field<SpinBox>(o, "voiceVolume").Text);
                Assert.False(Field<CheckBox>(o, "bloom").Checked);
                Assert.True(Field<CheckBox>(o, "background").Checked);
                Assert.Equal(before, File.ReadAllText(GameFixture.CurrentConfig));
                GameFixture.OptionsWindow().Close();
            });
        }
    }
}
