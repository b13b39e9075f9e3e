/*
 * Enumerates three time units: milliseconds, seconds and ticks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Moonwalk 
{
    public enum TimerType
    {
        Milliseconds,
        Seconds,
        Ticks
    }
}
