/*
 * Enumerates animation states; eight of its ten members pair a plain state with a Carry variant.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;



namespace Moonwalk
{
    public enum AnimationType
    {
        /// <summary>
        /// Default is the first member, so it equals zero, the value of an unset field.
        /// </summary>
        Default,
        Idle,
        Idle_Carry,
        Run,
        Run_Carry,
        Jump,
        Jump_Carry,
        Jump_Down,
        Jump_Down_Carry,
        Throw
    }
}
