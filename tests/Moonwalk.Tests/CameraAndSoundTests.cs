/*
 * Checks, on the game's own thread through the shared fixture, how the main camera drives what is
 * seen and heard: the world-to-screen helpers and their inverse, the volume and pan the sound
 * manager gives a position, the Tab zoom that turns on help overlays and orbit drawing, and the
 * background layers that track the camera. Each test sets the global camera, transform or
 * configuration itself and, where later tests depend on it, restores the old values in a finally
 * block, since every test class in the "Game" collection shares one running game.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Moonwalk.Info;
using Xunit;

namespace Moonwalk.Tests
{
    [Collection("Game")]
    public class CameraAndSoundTests
    {
        private readonly GameFixture f;

        public CameraAndSoundTests(GameFixture f)
        {
            this.f = f;
        }

        [Fact]
        public void AWorldPointMapsToTheScreenThroughTheCameraAndBack()
        {
            f.Run(() =>
            {
                Game.camera.Position = new Vector2(300, -200);
                Game.camera.Rotation = 0.7f;
                Game.camera.Zoom = new Vector2(0.5f, 0.5f);
                // The camera settings reach Game.transform only through this assignment, and both
                // checks below are made against the refreshed matrix.
                Game.transform = Game.camera.ViewTransformationMatrix();

                // The camera's position (in screen units) lands at the view's centre.
                Vector2 centre = Helpers.transformToScreen(new Vector2(3, -2));
                // The camera position (300, -200) and the world point (3, -2) meet at the centre,
                // so the test treats one world unit as 100 screen units; precision is two
                // decimals.
                Assert.Equal(GameInfo.SCREENX / 2f, centre.X, 2);
                Assert.Equal(GameInfo.SCREENY / 2f, centre.Y, 2);

                Vector2 world = new Vector2(7.5f, 1.25f);
                // A round trip under a non-zero rotation and a zoom of 0.5 must come back within
                // three decimals, so the inverse has to undo rotation, scale and offset together.
                Vector2 back = Helpers.invertScreenTransform(Helpers.transformToScreen(world));
                Assert.Equal(world.X, back.X, 3);
                Assert.Equal(world.Y, back.Y, 3);
            });
        }

        [Fact]
        public void SoundsFadeWithDistanceZoomAndTheSfxSettingAndPanAcrossTheScreen()
        {
            f.Run(() =>
            {
                // The volume setting and zoom are global and seen by later tests, so they are
                // saved here and put back in finally; the camera's position and rotation are not
                // put back.
                float sfx = GameInfo.SFXVOLUME;
                float zoom = Game.cameraController.currentZoom;
                try
                {
                    Game.camera.Position = Vector2.Zero;
                    Game.camera.Rotation = 0;
                    Game.cameraController.currentZoom = 1;
                    GameInfo.SFXVOLUME = 1;
                    SoundManager sounds = Game.soundManager;

                    // With the camera at the origin, zoom 1 and full SFX, the expected volume is 1
                    // at the camera, 0.5 at half of soundModifier away and 0 at twice it, so the
                    // result never goes below zero.
                    Assert.Equal(1f, sounds.volumeAt(Vector2.Zero, 1f), 3);
                    Assert.Equal(0.5f, sounds.volumeAt(new Vector2(GameInfo.soundModifier / 2, 0), 1f), 3);
                    Assert.Equal(0f, sounds.volumeAt(new Vector2(GameInfo.soundModifier * 2, 0), 1f), 3);

                    GameInfo.SFXVOLUME = 0.25f;
                    Assert.Equal(0.25f, sounds.volumeAt(Vector2.Zero, 1f), 3);
                    GameInfo.SFXVOLUME = 1;
                    Game.cameraController.currentZoom = 0.5f;
                    // Zoom 0.5 halves the volume at the camera itself, just as an SFX setting of
                    // 0.25 quarters it above.
                    Assert.Equal(0.5f, sounds.volumeAt(Vector2.Zero, 1f), 3);

                    Assert.Equal(0f, sounds.panAt(Vector2.Zero), 3);
                    Assert.Equal(0.5f, sounds.panAt(new Vector2(GameInfo.panModifier / 2, 0)), 3);
                    // Three panModifiers to the left is expected to stop at -1, the hard-left
                    // limit, rather than reach -3.
                    Assert.Equal(-1f, sounds.panAt(new Vector2(-GameInfo.panModifier * 3, 0)), 3);
                    // With the camera turned a half turn, what lies to the world's right is
                    // heard on the left.
                    Game.camera.Rotation = MathHelper.Pi;
                    Assert.Equal(-0.5f, sounds.panAt(new Vector2(GameInfo.panModifier / 2, 0)), 3);
                }
                finally
                {
                    GameInfo.SFXVOLUME = sfx;
                    Game.cameraController.currentZoom = zoom;
                }
            });
        }

        [Fact]
        public void HoldingTabZoomsOutShowingTheHelpAndTheOrbitsAndLettingGoZoomsBackIn()
        {
            // 120 frames let level 1 settle before its resting zoom is read as the value Tab must
            // return to.
            f.Play(1);
            f.Frames(120);
            float zoom = 0;
            List<HelpOverlay> help = null;
            f.Run(() =>
            {
                zoom = Game.cameraController.currentZoom;
                // Only overlays flagged rendersOnlyWhenZoomed are kept; the list is built on the
                // game thread, but its items are checked later from the test thread after each
                // batch of frames.
                help = Game.Ents.Values.Where(e => e.hasSystem("HelpOverlay"))
                    .Select(e => (HelpOverlay)e.getSystem("HelpOverlay")).Where(h => h.rendersOnlyWhenZoomed).ToList();
            });
            Assert.NotEmpty(help);
            Assert.All(help, h => Assert.False(h.active));
            f.Hold(Keys.Tab, true);
            f.Frames(300);
            // Within 300 held frames the zoom must have eased to about 0.1.
            f.Run(() => Assert.InRange(Game.cameraController.currentZoom, 0.09f, 0.11f));
            Assert.All(help, h => Assert.True(h.active));
            f.Hold(Keys.Tab, false);
            f.Frames(300);
            // After release the zoom must be back within 0.05 of the value read before Tab.
            f.Run(() => Assert.InRange(Game.cameraController.currentZoom, zoom - 0.05f, zoom + 0.05f));
            Assert.All(help, h => Assert.False(h.active));

            // Level 2's moon shows its orbit while zoomed out.
            f.Play(2);
            KeplerOrbit orbit = null;
            f.Run(() => orbit = (KeplerOrbit)Game.Ents.Values.First(e => e.hasSystem("KeplerOrbit")).getSystem("KeplerOrbit"));
            f.Hold(Keys.Tab, true);
            // Orbit drawing follows Tab within a single frame, unlike the eased zoom.
            f.Frames(1);
            Assert.True(orbit.renderingActive);
            f.Hold(Keys.Tab, false);
            f.Frames(1);
            Assert.False(orbit.renderingActive);
        }

        /// <summary>Draws the background alone and counts the pixels it coloured.</summary>
        private static int backgroundPixels()
        {
            // Renders into an off-screen target the size of the screen, cleared to black, so any
            // pixel not black was painted by the background; a background pixel that is itself
            // pure black would not be counted.
            GraphicsDevice device = Game.spriteBatch.GraphicsDevice;
            using (RenderTarget2D target = new RenderTarget2D(device, GameInfo.SCREENX, GameInfo.SCREENY))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                Game.scrollingBackground.render(new GameTime());
                // The target is unbound before GetData reads it back.
                device.SetRenderTarget(null);
                Color[] pixels = new Color[GameInfo.SCREENX * GameInfo.SCREENY];
                target.GetData(pixels);
                return pixels.Count(p => p != Color.Black);
            }
        }

        [Fact]
        public void TheBackgroundLayersFollowTheCameraByTheirZoomAndTheBackgroundOptionHidesThem()
        {
            f.Play(1);
            f.Run(() =>
            {
                ScrollingBackground background = Game.scrollingBackground;
                // The layer cameras are private, so the first one is read by reflection.
                XNA2dCamera layer = ((List<XNA2dCamera>)typeof(ScrollingBackground)
                    .GetField("cameras", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(background))[0];
                Game.camera.Zoom = Vector2.One;
                Game.camera.Rotation = 0.5f;
                Game.camera.Position = Vector2.Zero;
                // Each layer matrix is read only after update, which the assertions expect to
                // carry the camera change into the layer.
                background.update(null);
                Vector2 before = Vector2.Transform(Vector2.Zero, layer.ViewTransformationMatrix());
                Game.camera.Position = new Vector2(100, 0);
                background.update(null);
                Vector2 after = Vector2.Transform(Vector2.Zero, layer.ViewTransformationMatrix());
                // The world moves 100 pixels on screen; the layer moves by its zoom factor of that.
                Assert.Equal(100 * background.Zooms[0], (after - before).Length(), 2);
                Assert.Equal(0.5f, layer.Rotation);
                // Full coverage means every one of the SCREENX times SCREENY pixels was painted.
                Assert.Equal(GameInfo.SCREENX * GameInfo.SCREENY, backgroundPixels());
                // Far from the origin the tiles still cover the view.
                Game.camera.Position = new Vector2(248760, -177224);
                background.update(null);
                Assert.Equal(GameInfo.SCREENX * GameInfo.SCREENY, backgroundPixels());
            });

            Configuration original = Game.config;
            try
            {
                f.Run(() =>
                {
                    // A fresh copy of the saved configuration is changed, so the original object
                    // stays untouched for the finally block to put back.
                    Game.config = Game.fileSystem.loadConfiguration(GameFixture.CurrentConfig);
                    Game.config.scrollingBackgroundOn = false;
                });
                // The level is reloaded so the background option takes effect; with it off, no
                // pixel may be painted.
                f.Play(1);
                f.Run(() => Assert.Equal(0, backgroundPixels()));
            }
            finally
            {
                f.Run(() =>
                {
                    original.Init();
                    Game.config = original;
                });
            }
        }
    }
}
