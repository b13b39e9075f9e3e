/*
 * Builds and runs an options window with the Neoforce controls library. popupOptions pauses the
 * game, shows the mouse, creates the controls and loads the current settings into them. It then
 * hands the window to a manager that lives as long as this object. APPLY reads the controls into a
 * new Configuration, writes it to disk and makes it Game.config; DEFAULT loads the default file
 * into the controls only; closing the window unpauses the game. The game must call update and
 * render each frame for the window to take input and appear.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using TomShane.Neoforce.Controls;
using Microsoft.Xna.Framework;
using Moonwalk.Info;
using Microsoft.Xna.Framework.Input;
using Box2DX.Common;
using System.Windows;
using System.Text.RegularExpressions;
namespace Moonwalk
{
    public class Options
    {
        /// <summary>
        /// Created once in the constructor and reused; each popup adds a fresh window to it, and
        /// closing removes that window.
        /// </summary>
        Manager optionsManager;
        TomShane.Neoforce.Controls.Window optionsWindow;
        ComboBox resolutions;
        Label resolutionsLabel;
        CheckBox fullscreen;
        CheckBox bloom;
        CheckBox background;
        SpinBox SFXVolume;
        SpinBox musicVolume;
        SpinBox voiceVolume;
        
        Button applyChanges;
        Button defaults;

        /// <summary>
        /// On popup this refers to the same object as Game.config; APPLY and DEFAULT swap in other
        /// objects.
        /// </summary>
        Configuration toSave;//written out to file when new settings are applied
        public Options()
        {
            optionsManager = new Manager(Program.game, Game.graphics, "Default");
            optionsManager.Initialize();
        }

        public void popupOptions()
        {
            Game.paused = true;
            Program.game.IsMouseVisible = true;

            optionsWindow = new TomShane.Neoforce.Controls.Window(optionsManager);
            // Offsets from the screen centre; with SCREENY at 720 the window top lands at 360 -
            // 175 = 185.
            optionsWindow.Top = GameInfo.SCREENY / 2 - 175;
            optionsWindow.Left = GameInfo.SCREENX / 2 - 100;
            optionsWindow.IconVisible = false;
            optionsWindow.Text = "Options";

            // Must come before initializeResolutionsComboBox, which configures the ComboBox
            // created here and would otherwise hit a null field.
            populateResolutionsComboBox();

            TomShane.Neoforce.Controls.Label musicVolumeLabel = new TomShane.Neoforce.Controls.Label(optionsManager);
            Label SFXVolumeLabel = new Label(optionsManager);
            Label voiceVolumeLabel = new Label(optionsManager);

            initializeResolutionsComboBox();
            initializeResolutionsLabel();
            initializeFullscreenCheckBox();
            initializeBloomCheckBox();
            initializeBackgroundCheckBox();
            initializeSFXVolumeLabel(SFXVolumeLabel);
            initializeMusicVolumeLabel(musicVolumeLabel);
            initializeVoiceVolumeLabel(voiceVolumeLabel);
            initializeApplyChangesButton();
            initializeDefaultsButton();
                
            toSave = Game.config;
            // Runs after the initializers because it writes into the controls they create.
            applySettingsToOptionsWindow();

            //add menu items to window
            optionsWindow.Add(resolutions);
            optionsWindow.Add(resolutionsLabel);
            optionsWindow.Add(fullscreen);
            optionsWindow.Add(bloom);
            optionsWindow.Add(background);
            optionsWindow.Add(musicVolumeLabel);
            optionsWindow.Add(musicVolume);
            optionsWindow.Add(SFXVolumeLabel);
            optionsWindow.Add(SFXVolume);
            optionsWindow.Add(voiceVolumeLabel);
            optionsWindow.Add(voiceVolume);

            optionsWindow.Add(applyChanges);
            optionsWindow.Add(defaults);

            optionsWindow.Init();  //done adding, initialize

            optionsManager.Add(optionsWindow);  //add to the manager 

            // Each popup builds a new window, so the handler is attached to that window alone.
            optionsWindow.Closed += new WindowClosedEventHandler(optionsWindow_Closed);
        }

        
        private void optionsWindow_Closed(object sender, WindowClosedEventArgs e)
        {
            // The closed window is dropped from the manager, so it is no longer drawn or updated;
            // the next popup starts from scratch.
            optionsManager.Remove((TomShane.Neoforce.Controls.Window)sender);
            Game.paused = false;
            Program.game.IsMouseVisible = false;
        }
        private void applyChanges_MousePress(object sender, MouseEventArgs e)
        {
            // A new object rather than an edit of Game.config, so the comparison below can still
            // see the settings in effect.
            toSave = new Configuration();
            toSave.fullscreen = fullscreen.Checked;
            toSave.bloomOn = bloom.Checked;
            toSave.scrollingBackgroundOn = background.Checked;
            // A volume box whose text is not a number, for example an empty one, keeps the
            // current volume.
            double volume;
            toSave.MusicVolume = Double.TryParse(musicVolume.Text, out volume) ? (float)volume : Game.config.MusicVolume;
            toSave.SFXVolume = Double.TryParse(SFXVolume.Text, out volume) ? (float)volume : Game.config.SFXVolume;
            toSave.VoiceVolume = Double.TryParse(voiceVolume.Text, out volume) ? (float)volume : Game.config.VoiceVolume;
            // Items look like "1280 x 720", so splitting gives "1280" and "720".
            Regex sep = new Regex(" x ");
            string[] resString = sep.Split(resolutions.Text);
            // Without the separator, as when the box text is empty, Split yields one element and
            // the current size is kept; a piece that is not a number makes Double.Parse throw.
            if (resString.Length > 1)
            {
                toSave.screenSize = new Vector2((float)Double.Parse(resString[0]), (float)Double.Parse(resString[1]));
            }
            else
            {
                toSave.screenSize = Game.config.screenSize;
            }
     
            // Written before the restart check, so the file keeps the newly chosen screen size
            // even though the in-memory copy is reverted below.
            Game.fileSystem.SaveConfiguration(toSave, "C:\\Moonwalk\\currentconfig.xml");
            // Only these four settings trigger the reminder; volume changes alone go straight into
            // Game.config.
            if (Game.config.screenSize != toSave.screenSize
                || Game.config.fullscreen != toSave.fullscreen
                || Game.config.bloomOn != toSave.bloomOn
                || Game.config.scrollingBackgroundOn != toSave.scrollingBackgroundOn)
            {
                TomShane.Neoforce.Controls.Dialog dial = new TomShane.Neoforce.Controls.Dialog(optionsManager);
                dial.Description.Text = "Changes will not be made until game restarts.";
                dial.Height = 100;
                dial.CaptionVisible = false;
                dial.Text = "Resolution";
                dial.Caption.Text = "Resolution Reminder";
                dial.BorderVisible = true;
                dial.CloseButtonVisible = true;
                dial.Init();
                optionsManager.Add(dial);
            
                // The running game keeps its current screen size until restart, while the
                // fullscreen, bloom and background flags stay as chosen in the in-memory
                // configuration.
                toSave.screenSize = Game.config.screenSize;
            }
            toSave.Init();
            // From here Game.config is the new object, so the next popup and the next APPLY
            // comparison use these values.
            Game.config = toSave;
        }
        private void defaults_MousePress(object sender, MouseEventArgs e)
        {
            // Only the controls change; nothing is saved or applied until APPLY, which rebuilds
            // the configuration from the controls again. The resolution box is not reset.
            toSave = Game.fileSystem.loadConfiguration(System.IO.Path.Combine(".", "Config", "defaultConfig.xml"));
            applySettingsToOptionsWindow();
        }

        //
        //Initializers
        //

        private void initializeDefaultsButton()
        {
            defaults = new Button(optionsManager);
            defaults.Text = "DEFAULT";
            defaults.Width = 100;
            // Positions are in pixels relative to the options window; both buttons share the row
            // at 205.
            defaults.Top = 205;
            defaults.Left = 15;
            defaults.Height = 50;
            defaults.MousePress += new MouseEventHandler(defaults_MousePress);
        }

        private void initializeApplyChangesButton()
        {
            applyChanges = new Button(optionsManager);
            applyChanges.Text = "APPLY";
            applyChanges.Width = 100;
            applyChanges.Height = 50;
            applyChanges.Top = 205;
            applyChanges.Left = 150;
            applyChanges.MousePress += new MouseEventHandler(applyChanges_MousePress);
        }

        private void initializeVoiceVolumeLabel(TomShane.Neoforce.Controls.Label voiceVolumeLabel)
        {
            voiceVolumeLabel.Text = "Voice Volume";
            voiceVolumeLabel.Width = 150;
            voiceVolumeLabel.Top = 130;
            voiceVolumeLabel.Left = 15;
            // Minimum and Maximum below give a 0 to 1 range; APPLY reads the box text, not a
            // numeric value.
            voiceVolume = new SpinBox(optionsManager, SpinBoxMode.Range);
            voiceVolume.Maximum = 1.0f;
            voiceVolume.Minimum = 0.0f;
            voiceVolume.Top = 145;
            voiceVolume.Left = 15;
            voiceVolume.Init();
            voiceVolume.Width = 150;
        }

        private void initializeMusicVolumeLabel(TomShane.Neoforce.Controls.Label musicVolumeLabel)
        {
            musicVolumeLabel.Text = "Music Volume";
            musicVolumeLabel.Width = 150;
            musicVolumeLabel.Top = 75;
            musicVolumeLabel.Left = 15;
            musicVolume = new SpinBox(optionsManager, SpinBoxMode.Range);
            musicVolume.Maximum = 1.0f;
            musicVolume.Minimum = 0.0f;
            musicVolume.Top = 90;
            musicVolume.Left = 15;
            musicVolume.Init();
            musicVolume.Width = 150;
        }

        private void initializeSFXVolumeLabel(Label SFXVolumeLabel)
        {
            SFXVolumeLabel.Text = "SFX Volume";
            SFXVolumeLabel.Width = 150;
            SFXVolumeLabel.Top = 15;
            SFXVolumeLabel.Left = 15;
            // Same layout pattern as the music and voice boxes, at the top of the left column.
            SFXVolume = new SpinBox(optionsManager, SpinBoxMode.Range);
            SFXVolume.Maximum = 1.0f;
            SFXVolume.Minimum = 0.0f;
            SFXVolume.Top = 35;
            SFXVolume.Left = 15;
            SFXVolume.Init();
            SFXVolume.Width = 150;
        }

        private void initializeBackgroundCheckBox()
        {
            background = new CheckBox(optionsManager);
            background.Text = "Parallax Background";
            background.Width = 150;
            background.Top = 95;
            background.Left = 215;
            background.Init();
        }

        private void initializeBloomCheckBox()
        {
            bloom = new CheckBox(optionsManager);
            bloom.Text = "Bloom";
            bloom.Width = 150;
            bloom.Top = 75;
            bloom.Left = 215;
            bloom.Init();
        }

        private void initializeFullscreenCheckBox()
        {
            fullscreen = new CheckBox(optionsManager);
            fullscreen.Text = "Fullscreen";
            fullscreen.Width = 150;
            fullscreen.Top = 55;
            fullscreen.Left = 215;
            fullscreen.Init();
        }

        private void initializeResolutionsLabel()
        {
            resolutionsLabel = new Label(optionsManager);
            resolutionsLabel.Text = "Resolution";
            resolutionsLabel.Top = 15;
            resolutionsLabel.Left = 215;
            resolutionsLabel.Width = 150;
        }

        private void initializeResolutionsComboBox()
        {
            // Depends on populateResolutionsComboBox having created the ComboBox first.
            resolutions.Width = 150;
            resolutions.Init();
            resolutions.ToolTip.Text = "Screen resolution. Will set after restart.";
            resolutions.Top = 30;
            resolutions.Left = 215;
        }

        private void populateResolutionsComboBox()
        {
            resolutions = new ComboBox(optionsManager);
            // An item's text carries only width and height, so modes that differ in other
            // properties give identical entries.
            DisplayModeCollection modes = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;
            foreach (DisplayMode d in modes)
            {
                // This " x " format is what applyChanges_MousePress splits to recover the size.
                resolutions.Items.Add(d.Width + " x " + d.Height);
            }
        }

        public void applySettingsToOptionsWindow()
        {
            // Falls back to Game.config when called before any popup has set toSave.
            Configuration settings = toSave ?? Game.config;
            fullscreen.Checked = settings.fullscreen;
            bloom.Checked = settings.bloomOn;
            background.Checked = settings.scrollingBackgroundOn;
            // Volumes go in as text, which APPLY parses back; the resolution box is not set here.
            musicVolume.Text = "" + settings.MusicVolume;
            SFXVolume.Text = "" + settings.SFXVolume;
            voiceVolume.Text = "" + settings.VoiceVolume;
        }

        public void render(GameTime delta)
        {
            // Draws whatever the manager holds, including reminder dialogs left open after APPLY.
            optionsManager.Draw(delta);
        }

        public void update(GameTime delta)
        {
            //if Game is out of focus, then do not listen for keyboard input
            if (!Program.game.IsActive)
            {
                return;
            }
            optionsManager.Update(delta);
        }


    }
}
