using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Moonwalk.Info;
namespace Moonwalk
{
    public class SimpleGraphics
    {
        /// <summary>
        /// Loaded the first time the class is used, so Game.contentManager must be ready by then.
        /// </summary>
        public static Texture2D pixel = Game.contentManager.Load<Texture2D>("pixel");
        public static Texture2D circle = Game.contentManager.Load<Texture2D>("circle");
        public static void drawEllipse(Vector2 center, float a, float b, float phi, Color color)
        {
            // Center and semi-axes are scaled by WORLD_TO_SCREEN (100). The scale assumes a
            // 256-pixel circle texture, so a = 1 gives 200 pixels across. The origin is the
            // top-left corner, so phi turns the ellipse about that corner, not its centre.
            Game.spriteBatch.Draw(circle, WorldInfo.WORLD_TO_SCREEN * center - new Vector2(WorldInfo.WORLD_TO_SCREEN * a, WorldInfo.WORLD_TO_SCREEN * b), null, color, phi, Vector2.Zero, new Vector2(200f * a / 256, 200f * b / 256), SpriteEffects.None, 0);
        }

        public static void fillRect(Rectangle rect,Color backgroundColor)
        {
            Game.spriteBatch.Draw(pixel, rect, backgroundColor);
        }

        public static void drawRect(Rectangle rect,Color borderColor){
            //left
            Game.spriteBatch.Draw(pixel, new Rectangle(rect.Left - 2, rect.Top - 2, 2, rect.Height + 5), borderColor);
            //top
            Game.spriteBatch.Draw(pixel, new Rectangle(rect.Left - 2, rect.Top - 2, rect.Width , 2), borderColor);
            //bottom
            Game.spriteBatch.Draw(pixel, new Rectangle(rect.Left - 2, rect.Top  + rect.Height + 3, rect.Width, 2), borderColor);
            //right
            Game.spriteBatch.Draw(pixel, new Rectangle(rect.Left + rect.Width - 2, rect.Top - 2, 2, rect.Height + 7), borderColor);
        }
        public static void drawLine(Vector2 point1, Vector2 point2, Color lineColor, int width)
        {
            // calculate the distance between the two vectors
            float distance = Vector2.Distance(point1, point2);

            // calculate the angle between the two vectors
            Vector2 diff = point2 - point1;
            // Coinciding points give a zero vector here. Distance is then 0, so the rectangle has
            // no width.
            diff.Normalize();

            // stretch the pixel between the two vectors
            Game.spriteBatch.Draw(pixel,
                            new Rectangle((int)point1.X, (int)point1.Y, (int)distance, width),
                            new Rectangle(0, 0, 1, 1),
                            lineColor,
                            Helpers.rectangularToPolar(diff).Y,
                            Vector2.Zero,
                            SpriteEffects.None,
                            0);
        }

        public static void drawStrokedText(string toDisplay, SpriteFont Font, Vector2 textPosition, Color textColor, Color strokeColor)
        {
            if (toDisplay == null)
                toDisplay = "null";
            // Four one-pixel offsets in the stroke colour form the outline. The text is drawn last
            // so it sits on top.
            Game.spriteBatch.DrawString(Font, toDisplay, textPosition - new Vector2(1, 0), strokeColor);
            Game.spriteBatch.DrawString(Font, toDisplay, textPosition + new Vector2(1, 0), strokeColor);
            Game.spriteBatch.DrawString(Font, toDisplay, textPosition + new Vector2(0, 1), strokeColor);
            Game.spriteBatch.DrawString(Font, toDisplay, textPosition - new Vector2(0, 1), strokeColor);
            Game.spriteBatch.DrawString(Font, toDisplay, textPosition, textColor);

        }
        //draws over the screen with some text that fades in and out and is centered around the middle of the screen
        public static void flashMessage(Timer waitTimer, GameTime t, String text)
        {

            // Alpha falls from 255 at time 0 to 0 at triggerTime. Example: halfway gives 127.
            SimpleGraphics.fillRect(new Rectangle(0, 0, GameInfo.SCREENX, GameInfo.SCREENY), new Color((byte)0, (byte)0, (byte)0, (byte)(255 - 255 * (waitTimer.getTime() / waitTimer.triggerTime))));
            SimpleGraphics.drawStrokedText(text, Game.contentManager.Load<SpriteFont>("ZedFont"), new Vector2(GameInfo.SCREENX / 2 - 100, GameInfo.SCREENY / 2 - 100),
                new Color((byte)255, (byte)255, (byte)255, (byte)(255 - 255 * (waitTimer.getTime() / waitTimer.triggerTime))), Color.Black);
        }
        //fades from black to clear and back to black over waitTimer.triggerTime 
        public static void fade(Timer waitTimer)
        {
            // V-shaped alpha: 255 at the start, 0 at the midpoint, 255 at the end. Example:
            // triggerTime 2000 at t 500 gives 512 × 0.25 = 128. At t 0 it gives 256, clamped to
            // 255.
            byte toSet = (byte)Math.Min(512f * Math.Abs((waitTimer.getTime() - waitTimer.triggerTime / 2f) / waitTimer.triggerTime), 255);
            SimpleGraphics.fillRect(new Rectangle(0, 0, GameInfo.SCREENX, GameInfo.SCREENY), new Color((byte)0, (byte)0, (byte)0, toSet));
        }
    }
}
