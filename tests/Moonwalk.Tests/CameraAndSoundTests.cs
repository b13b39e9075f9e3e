using Microsoft.Xna.Framework;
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
                Game.transform = Game.camera.ViewTransformationMatrix();

                // The camera's position (in screen units) lands at the view's centre.
                Vector2 centre = Helpers.transformToScreen(new Vector2(3, -2));
                Assert.Equal(GameInfo.SCREENX / 2f, centre.X, 2);
                Assert.Equal(GameInfo.SCREENY / 2f, centre.Y, 2);

                Vector2 world = new Vector2(7.5f, 1.25f);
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
                float sfx = GameInfo.SFXVOLUME;
                float zoom = Game.cameraController.currentZoom;
                try
                {
                    Game.camera.Position = Vector2.Zero;
                    Game.camera.Rotation = 0;
                    Game.cameraController.currentZoom = 1;
                    GameInfo.SFXVOLUME = 1;
                    SoundManager sounds = Game.soundManager;

                    Assert.Equal(1f, sounds.volumeAt(Vector2.Zero, 1f), 3);
                    Assert.Equal(0.5f, sounds.volumeAt(new Vector2(GameInfo.soundModifier / 2, 0), 1f), 3);
                    Assert.Equal(0f, sounds.volumeAt(new Vector2(GameInfo.soundModifier * 2, 0), 1f), 3);

                    GameInfo.SFXVOLUME = 0.25f;
                    Assert.Equal(0.25f, sounds.volumeAt(Vector2.Zero, 1f), 3);
                    GameInfo.SFXVOLUME = 1;
                    Game.cameraController.currentZoom = 0.5f;
                    Assert.Equal(0.5f, sounds.volumeAt(Vector2.Zero, 1f), 3);

                    Assert.Equal(0f, sounds.panAt(Vector2.Zero), 3);
                    Assert.Equal(0.5f, sounds.panAt(new Vector2(GameInfo.panModifier / 2, 0)), 3);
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
    }
}
