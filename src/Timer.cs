/*
 * Adds up elapsed game time in the unit chosen at construction and reports when the total reaches
 * triggerTime. The counter keeps growing after it triggers until reset is called. For example, a
 * 500 ms timer fed 16.67 ms frames triggers on the 30th increment, since 29 frames reach only 483
 * ms.
 */
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace Moonwalk
{
   [XmlRoot(ElementName = "Timer", Namespace = null, IsNullable = true)]
   public class Timer
   {
      public float triggerTime;
      private float counter;
      private TimerType type;

      public float getTime()
      { return counter; }

      public Timer() {}

      public Timer(float trigger, TimerType type)
      {
         this.triggerTime = trigger;
         this.counter = 0;
         this.type = type;
      }

      public void increment(GameTime t)
      {
         float value = 0;
         if(type == TimerType.Milliseconds)
         {
            value = (float)t.ElapsedGameTime.TotalMilliseconds;
         }
         else if(type == TimerType.Seconds)
         {
            value = (float)t.ElapsedGameTime.TotalSeconds;
         }
         else if(type == TimerType.Ticks)
         {
            // Ticks are TimeSpan ticks of 100 ns.
            value = t.ElapsedGameTime.Ticks;
         }
         counter += value;
      }

      public bool hasTriggered()
      {
         return counter >= triggerTime;
      }

      public void reset()
      { counter = 0; }
   }
}
