using Microsoft.Xna.Framework;

namespace Moonwalk
{
    /// <summary>
    /// A 2D camera over a view rectangle. Position is in screen pixels (world coordinates times
    /// WORLD_TO_SCREEN); the view transformation puts Position at the view's centre, turned by
    /// Rotation and scaled by Zoom.
    /// </summary>
    public class XNA2dCamera
    {
        public Vector2 Position;
        public float Rotation;
        public Vector2 Zoom = Vector2.One;
        private Microsoft.Xna.Framework.Game game;
        private Rectangle? view;

        /// <summary>
        /// Views the game's whole viewport, whatever size the back buffer takes later.
        /// </summary>
        public XNA2dCamera(Microsoft.Xna.Framework.Game game)
        {
            this.game = game;
        }

        public XNA2dCamera(int x, int y, int width, int height, Microsoft.Xna.Framework.Game game)
        {
            view = new Rectangle(x, y, width, height);
        }

        public Matrix ViewTransformationMatrix()
        {
            Rectangle view = this.view ?? game.GraphicsDevice.Viewport.Bounds;
            return Matrix.CreateTranslation(-Position.X, -Position.Y, 0)
                * Matrix.CreateRotationZ(Rotation)
                * Matrix.CreateScale(Zoom.X, Zoom.Y, 1)
                * Matrix.CreateTranslation(view.X + view.Width / 2f, view.Y + view.Height / 2f, 0);
        }
    }
}
