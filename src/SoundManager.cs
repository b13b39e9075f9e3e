using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Moonwalk.Info;

namespace Moonwalk
{
    /// <summary>
    /// Plays sound effects positionally, heard from the camera's focus: quieter with distance
    /// (silent soundModifier world units away) and when zoomed out (by ZOOMSOUNDFALLOFF), panned
    /// by the offset across the screen (fully to one side panModifier units off), and scaled by
    /// the SFX volume.
    /// </summary>
    public class SoundManager
    {
        public SoundManager()
        {
        }

        public void playAt(SoundEffect sound, Vector2 worldPosition, float pitch, float volume)
        {
            sound.Play(volumeAt(worldPosition, volume), MathHelper.Clamp(pitch, -1f, 1f), panAt(worldPosition));
        }

        /// <summary>
        /// Plays at full volume with a pitch picked between -pitchRange and pitchRange.
        /// </summary>
        public void playAtRandom(SoundEffect sound, Vector2 worldPosition, float pitchRange)
        {
            playAt(sound, worldPosition, ((float)Helpers.generator.NextDouble() * 2 - 1) * pitchRange, 1f);
        }

        public float volumeAt(Vector2 worldPosition, float volume)
        {
            float distance = (worldPosition - listener()).Length();
            float zoom = Math.Min(1f, Game.cameraController.currentZoom);
            float heard = volume * GameInfo.SFXVOLUME * (1 - distance / GameInfo.soundModifier)
                * (float)Math.Pow(zoom, GameInfo.ZOOMSOUNDFALLOFF);
            return MathHelper.Clamp(heard, 0f, 1f);
        }

        public float panAt(Vector2 worldPosition)
        {
            // The offset turned into the camera's frame; its X is across the screen.
            Vector2 offset = Vector2.Transform(worldPosition - listener(), Matrix.CreateRotationZ(Game.camera.Rotation));
            return MathHelper.Clamp(offset.X / GameInfo.panModifier, -1f, 1f);
        }

        private Vector2 listener()
        {
            return Helpers.screenToWorld(Game.camera.Position);
        }
    }
}
