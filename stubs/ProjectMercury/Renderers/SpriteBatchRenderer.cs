// Small replacement for the ProjectMercury particle library, written for this port.

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace ProjectMercury.Renderers
{
    /// <summary>
    /// Draws the live particles of an effect with its own SpriteBatch, through a transform
    /// matrix. Particle positions are drawn as given (the game triggers effects in screen
    /// pixels and passes the camera transform, like its other sprites).
    /// </summary>
    public class SpriteBatchRenderer
    {
        public IGraphicsDeviceService GraphicsDeviceService;

        private SpriteBatch spriteBatch;

        /// <summary>Creates the SpriteBatch if the graphics device already exists; otherwise
        /// it is created on the first RenderEffect.</summary>
        public void LoadContent(ContentManager content)
        {
            if (GraphicsDeviceService != null && GraphicsDeviceService.GraphicsDevice != null)
            {
                spriteBatch = new SpriteBatch(GraphicsDeviceService.GraphicsDevice);
            }
        }

        /// <summary>Draws every emitter's live particles: texture centred on the particle,
        /// tinted by its colour times its opacity, scaled and rotated.</summary>
        public void RenderEffect(ParticleEffect effect, ref Matrix transform)
        {
            if (effect == null)
            {
                return;
            }
            foreach (Emitter emitter in effect)
            {
                if (emitter.ActiveParticlesCount == 0 || emitter.ParticleTexture == null)
                {
                    continue;
                }
                SpriteBatch batch = GetSpriteBatch();
                Texture2D texture = emitter.ParticleTexture;
                Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transform);
                foreach (Particle p in emitter.Particles)
                {
                    // SpriteBatch colours are premultiplied, so scale all channels by the opacity.
                    Color tint = p.Colour * MathHelper.Clamp(p.Opacity, 0f, 1f);
                    batch.Draw(texture, p.Position, null, tint, p.Rotation, origin, p.Scale, SpriteEffects.None, 0f);
                }
                batch.End();
            }
        }

        private SpriteBatch GetSpriteBatch()
        {
            if (spriteBatch == null)
            {
                if (GraphicsDeviceService == null || GraphicsDeviceService.GraphicsDevice == null)
                {
                    throw new InvalidOperationException("SpriteBatchRenderer: set GraphicsDeviceService (with a created device) before rendering.");
                }
                spriteBatch = new SpriteBatch(GraphicsDeviceService.GraphicsDevice);
            }
            return spriteBatch;
        }
    }
}
