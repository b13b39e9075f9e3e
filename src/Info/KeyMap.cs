/*
 * Static key bindings read by input code such as PlayerInteract. Since they are static fields,
 * changing one affects every reader.
 */
using Microsoft.Xna.Framework.Input;

namespace Moonwalk.Info
{
    class KeyMap
    {
        public KeyMap()
        {

        }

        public static Keys Left = Keys.Left;
        public static Keys Right = Keys.Right;
        public static Keys Jump = Keys.Up;
        public static Keys Fall = Keys.Down;
        public static Keys Zoom = Keys.Tab;
        public static Keys Interact = Keys.E;
        public static Keys NextLevel = Keys.Z;
        public static Keys Restart = Keys.R;
        public static Keys Quit = Keys.Escape;
    }
}
