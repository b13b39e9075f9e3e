/*
 * Cuts a texture into animations. Each row of square cells, spriteSize pixels wide, becomes one
 * Animation. That animation uses the row's non-transparent cells from left to right as frames,
 * gives each one timeStep, and takes the type at the same index in types. Cells whose pixels all
 * have zero alpha are skipped, so gaps in a row do not become blank frames. loadAssets reads
 * spriteSize and types, so both need values before it runs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Moonwalk
{
    public class SpriteSheet
    {
        [System.Xml.Serialization.XmlIgnore]
        private Ent parent;
        private Texture2D tex;
        private List<Animation> animations;

        public string asset;
        public int spriteSize;
        public int numAnimations;
        public List<AnimationType> types;
        public float timeStep;

        public SpriteSheet()
        { }

        public List<Animation> getAnimations()
        {
            return animations;
        }

        public SpriteSheet(Ent parent, string asset, int numAnimations, float timeStep)
        {
            this.parent = parent;
            this.asset = asset;
            this.numAnimations = numAnimations;
            this.timeStep = timeStep;
            loadAssets();
        }

        /// <summary>
        /// With spriteSize 32, row 1 and sprite 2, the cell spans y 32 to 63 and x 64 to 95.
        /// </summary>
        private bool isEmpty(int row, int sprite)
        {
            int topY = row * spriteSize;
            int leftX = sprite * spriteSize;

            Color[] colorData = new Color[tex.Width * tex.Height];
            // GetData returns pixels row by row, so copying them into a [y, x] array lets the cell
            // be addressed directly.
            tex.GetData<Color>(colorData);
            Color[,] colorData2D = new Color[tex.Height, tex.Width];
            int count = 0;

            for (int y = 0; y < tex.Height; y++)
            {
                for (int x = 0; x < tex.Width; x++)
                {
                    colorData2D[y, x] = colorData[count];
                    count++;
                }
            }

            for (int y = topY; y < topY + spriteSize; y++)
            {
                for (int x = leftX; x < leftX + spriteSize; x++)
                {
                    // A single pixel with non-zero alpha makes the cell count as a frame.
                    if (colorData2D[y, x].A != 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void loadAssets()
        {
            tex = Game.contentManager.Load<Texture2D>(asset);
            animations = new List<Animation>();
            for (int row = 0; row < numAnimations; row++)
            {
                List<Sprite> frames = new List<Sprite>();
                List<float> frameDurations = new List<float>();
                int leftX = 0;
                // With a width of 128 and spriteSize 32, the cells start at x 0, 32, 64 and 96.
                while (leftX < tex.Width)
                {
                    // Dividing by spriteSize turns the pixel offset into the cell index that
                    // isEmpty expects.
                    if (!isEmpty(row, leftX / spriteSize))
                    {
                        Sprite tempSprite = new Sprite(asset);
                        tempSprite.setRectangle(new Rectangle(leftX, row * spriteSize, spriteSize, spriteSize));
                        frames.Add(tempSprite);
                        frameDurations.Add(timeStep);
                    }
                    leftX += spriteSize;
                }
                // types needs at least numAnimations entries, since each row takes the entry at
                // its own index.
                animations.Add(new Animation(parent, frames, frameDurations, types[row]));
            }
        }
    }
}
