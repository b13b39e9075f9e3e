/*
 * Names five screen positions: the four corners and the center.
 */
using Microsoft.Xna.Framework.Graphics;


namespace Moonwalk
{
    public enum ScreenLocation
    {
        TopLeft, TopRight, BottomLeft, BottomRight, Center
    }
}
