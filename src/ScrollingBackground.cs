/*
 * Draws a parallax background from sprite layers, each paired by list index with a zoom value and
 * its own XNA2dCamera. On each update, every layer camera copies the main camera's rotation and
 * its zoom-scaled position. render then tiles each layer's texture over a window around that
 * layer's camera. Built from XML, the object fills layers and Zooms and needs loadAssets to build
 * the cameras; the other constructor builds the cameras directly and also sets the sprite scales.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Moonwalk;
using Moonwalk.Info;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace Moonwalk
{
    [Serializable]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "ScrollingBackground")]
    public class ScrollingBackground
    {
        /// <summary>
        /// layers and Zooms must have the same length and order, since layer i is drawn with the
        /// camera built from Zooms[i].
        /// </summary>
        public List<Sprite> layers;
        public List<float> Zooms;
        public float zoomFactor = .12f;
        [XmlIgnore()]
        private List<XNA2dCamera> cameras = new List<XNA2dCamera>();
        public bool enabled = true;


        public ScrollingBackground()
        {
        }

        /// <summary>
        /// This appends one camera per zoom, so the cameras list lines up with Zooms only if it is
        /// empty when loadAssets runs.
        /// </summary>
        public void loadAssets()
        {
            foreach (Sprite sprite in layers)
            {
                sprite.loadAssets();
            }
            foreach (float zoom in Zooms)
            {
                var cam = new XNA2dCamera(0, 0, GameInfo.SCREENX, GameInfo.SCREENY, Program.game);
                cam.Zoom = new Vector2(zoom, zoom);
                cameras.Add(cam);
            }
        }

        public ScrollingBackground(List<Sprite> layers, List<float> zooms)
        {
            if (enabled)
            {
                this.layers = layers;
                this.Zooms = zooms;
                cameras = new List<XNA2dCamera>();
                foreach (float zoom in zooms)
                {
                    var cam = new XNA2dCamera(0, 0, GameInfo.SCREENX, GameInfo.SCREENY, Program.game);
                    cam.Zoom = new Vector2(zoom, zoom);
                    cameras.Add(cam);
                }
                foreach (Sprite sprite in layers)
                {
                    // The scale is the inverse of the layer's zoom, so the texture shows at its
                    // native size on screen; e.g. zoom 0.5 gives scale 2.
                    sprite.scale = 1/zooms.ElementAt<float>(layers.IndexOf(sprite));
                }
            }
        }


        public void update(GameTime delta)
        {
            if(enabled)
            foreach (XNA2dCamera cam in cameras)
            {
                // The position is scaled by the main camera's zoom, so a layer with a smaller zoom
                // shifts less on screen for the same camera motion. For example, main zoom 1 at
                // position 1000 shifts a 0.5-zoom layer's view by 500 screen pixels.
                cam.Position = Game.camera.Position*Game.camera.Zoom;
                cam.Rotation = Game.camera.Rotation;
            }
        }

        public void render(GameTime delta)
        {
            if (enabled)
            foreach (Sprite sprite in layers)
            {
                if (!float.IsInfinity(Game.cameraController.currentZoom))
                {
                    // Start point backs off 1000/zoom from the layer's camera, snapped down to the
                    // grid of scaled tiles, so the tiles stay in place as the camera moves over
                    // them.
                    float x = (float)Math.Floor((cameras.ElementAt<XNA2dCamera>(layers.IndexOf(sprite)).Position.X - 1000 / cameras.ElementAt<XNA2dCamera>(layers.IndexOf(sprite)).Zoom.X) / (sprite.texture.Width * sprite.scale));
                    float y = (float)Math.Floor((cameras.ElementAt<XNA2dCamera>(layers.IndexOf(sprite)).Position.Y - 1000 / cameras.ElementAt<XNA2dCamera>(layers.IndexOf(sprite)).Zoom.Y) / (sprite.texture.Height * sprite.scale));
                    x *= sprite.texture.Width * sprite.scale;
                    y *= sprite.texture.Height * sprite.scale;
                    // Each layer gets its own Begin/End pair so it can use its own camera's view
                    // matrix; within a layer, BackToFront sorts the draws by sprite.layer.
                    Game.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, transformMatrix: cameras.ElementAt<XNA2dCamera>(layers.IndexOf(sprite)).ViewTransformationMatrix());
                    // Tiles cover 2000/zoom units per axis, plus the tile the snap backed off,
                    // stepping by the scaled texture size; e.g. zoom 0.5 covers 4000 units.
                    for (float i = x; i < x + 2000 / cameras.ElementAt<XNA2dCamera>(layers.IndexOf(sprite)).Zoom.X + sprite.texture.Width * sprite.scale; i += sprite.texture.Width * sprite.scale)
                    {
                        for (float j = y; j < y + 2000 / cameras.ElementAt<XNA2dCamera>(layers.IndexOf(sprite)).Zoom.Y + sprite.texture.Height * sprite.scale; j += sprite.texture.Height * sprite.scale)
                        {
                            Game.spriteBatch.Draw(sprite.texture, new Vector2(i, j), null, Color.White, 0f, Vector2.Zero, sprite.scale, SpriteEffects.None, sprite.layer);
                        }
                    }
                    Game.spriteBatch.End();
                }
            }
        }
    }
}
