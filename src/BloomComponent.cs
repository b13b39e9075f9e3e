using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Moonwalk
{
    /// <summary>
    /// Makes the bright parts of the frame glow. No shader compiler is at hand, so Draw works on
    /// the CPU: it reads the frame drawn so far, keeps what is brighter than the threshold at a
    /// quarter of the size, blurs it and draws it back over the frame additively.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        private const int Reduction = 4;

        public BloomSettings Settings;

        private Color[] frame;
        private Vector3[] bright;
        private Vector3[] blurred;
        private Color[] glow;
        private Texture2D glowTexture;
        private SpriteBatch spriteBatch;

        public BloomComponent(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth, height = pp.BackBufferHeight;
            int w = width / Reduction, h = height / Reduction;
            if (glowTexture == null || glowTexture.Width != w || glowTexture.Height != h)
            {
                frame = new Color[width * height];
                bright = new Vector3[w * h];
                blurred = new Vector3[w * h];
                glow = new Color[w * h];
                glowTexture = new Texture2D(GraphicsDevice, w, h);
                spriteBatch = new SpriteBatch(GraphicsDevice);
            }
            GraphicsDevice.GetBackBufferData(frame);
            extractBright(width, w, h);
            int radius = Math.Max(1, (int)(Settings.BlurAmount / 2));
            blur(bright, blurred, w, h, radius, 1, 0);
            blur(blurred, bright, w, h, radius, 0, 1);
            for (int i = 0; i < glow.Length; i++)
            {
                Vector3 c = saturate(bright[i], Settings.BloomSaturation) * Settings.BloomIntensity;
                glow[i] = new Color(Vector3.Clamp(c, Vector3.Zero, Vector3.One));
            }
            glowTexture.SetData(glow);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
            spriteBatch.Draw(glowTexture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Averages each Reduction-square block, keeping only what lies above the threshold,
        /// rescaled to 0..1.
        /// </summary>
        private void extractBright(int width, int w, int h)
        {
            float threshold = Settings.BloomThreshold;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Vector3 sum = Vector3.Zero;
                    for (int dy = 0; dy < Reduction; dy++)
                        for (int dx = 0; dx < Reduction; dx++)
                            sum += frame[(y * Reduction + dy) * width + x * Reduction + dx].ToVector3();
                    Vector3 c = sum / (Reduction * Reduction);
                    bright[y * w + x] = Vector3.Max(Vector3.Zero, (c - new Vector3(threshold)) / (1 - threshold));
                }
            }
        }

        /// <summary>
        /// A box blur along one axis (step dx, dy) with the given radius.
        /// </summary>
        private static void blur(Vector3[] from, Vector3[] to, int w, int h, int radius, int dx, int dy)
        {
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Vector3 sum = Vector3.Zero;
                    int count = 0;
                    for (int k = -radius; k <= radius; k++)
                    {
                        int sx = x + k * dx, sy = y + k * dy;
                        if (sx < 0 || sy < 0 || sx >= w || sy >= h)
                            continue;
                        sum += from[sy * w + sx];
                        count++;
                    }
                    to[y * w + x] = sum / count;
                }
            }
        }

        private static Vector3 saturate(Vector3 color, float saturation)
        {
            float grey = Vector3.Dot(color, new Vector3(0.3f, 0.59f, 0.11f));
            return Vector3.Lerp(new Vector3(grey), color, saturation);
        }
    }
}
