using Microsoft.Xna.Framework;


namespace Moonwalk
{
    /// <summary>
    /// A float pair rectangle, calculates its top left and bottom right corners.
    /// </summary>
    public struct FRect
    {
        private Vector2 topLeft;
        private Vector2 bottomRight;

        public Vector2 TopLeft { get { return topLeft; } set { topLeft = value; } }
        public Vector2 TopRight { get { return new Vector2(bottomRight.X, topLeft.Y); } set { bottomRight.X = value.X; topLeft.Y = value.Y; } }
        public Vector2 BottomRight { get { return bottomRight; } set { bottomRight = value; } }
        public Vector2 BottomLeft { get { return new Vector2(topLeft.X, bottomRight.Y); } set { topLeft.X = value.X; bottomRight.Y = value.Y; } }

        public float Top { get { return TopLeft.Y; } set { topLeft.Y = value; } }
        public float Left { get { return TopLeft.X; } set { topLeft.X = value; } }
        public float Bottom { get { return BottomRight.Y; } set { bottomRight.Y = value; } }
        public float Right { get { return BottomRight.X; } set { bottomRight.X = value; } }

        /// <summary>
        /// Nothing orders the corners, so a reversed rectangle gives a negative Width or Height.
        /// For example, a left of 5 and a right of 2 give a width of -3.
        /// </summary>
        public float Width { get { return bottomRight.X - topLeft.X; } }
        public float Height { get { return bottomRight.Y - topLeft.Y; } }

        /// <summary>
        /// Constructor for the Rect structure, calcualtes the top left and bottom right positions.
        /// Uses Vector2.
        /// </summary>
        /// <param name="topleft">The top left position.</param>
        /// <param name="bottomright">The bottom right position.</param>
        public FRect(Vector2 topleft, Vector2 bottomright)
        {
            topLeft = topleft;
            bottomRight = bottomright;
        }

        /// <summary>
        /// Constructor for the Rect structure, calcualtes the top left and bottom right positions.
        /// Uses floats.
        /// </summary>
        /// <param name="top">Top float, a Top position.</param>
        /// <param name="left">Left float, a Left position.</param>
        /// <param name="bottom">Bottom float, a Bottom position.</param>
        /// <param name="right">Right float, a Right position.</param>
        public FRect(float top, float left, float bottom, float right)
        {
            topLeft = new Vector2(left, top);
            bottomRight = new Vector2(right, bottom);
        }

        /// <summary>
        /// Returns if the position passed in as a param is in the Rect.
        /// </summary>
        /// <param name="Point">The position of the point.</param>
        /// <returns></returns>
        public bool Contains(Vector2 Point)
        {
            // Edges are inclusive, so a point lying exactly on the border counts as inside.
            return topLeft.X <= Point.X && bottomRight.X >= Point.X && topLeft.Y <= Point.Y && bottomRight.Y >= Point.Y;
        }

        /// <summary>
        /// Returns if the Rect passed in as a param intersects the current rect.
        /// </summary>
        /// <param name="Rect">The Rect to compare to the current.</param>
        /// <returns></returns>
        public bool Intersects(FRect Rect)
        {
            // Rectangles that only touch along an edge count as intersecting, because the
            // comparisons are strict.
            return !(Bottom < Rect.Top || Top > Rect.Bottom || Right < Rect.Left || Left > Rect.Right);
        }
    }
}
