/*
 * StartupState shows two splash images one after the other, each for a five-second timer with a
 * fade, then sets isDone, which StartupToMenuTransition reads. Only one timer advances at a time:
 * the first until it triggers, then the second. render picks the image from the first timer's
 * state, so the second image appears as soon as the first timer ends.
 */
using Microsoft.Xna.Framework;
using Moonwalk.Info;
using Microsoft.Xna.Framework.Graphics;

namespace Moonwalk
{
    public class StartupState : State
    {
        Timer adTimer1 = new Timer(5, TimerType.Seconds);
        Timer adTimer2 = new Timer(5, TimerType.Seconds);
        Texture2D cmulogo = Game.contentManager.Load<Texture2D>("StartupAds/cmulogo");
        Texture2D gcslogo = Game.contentManager.Load<Texture2D>("StartupAds/gcslogo");
        public bool isDone = false;

        /// <summary>
        /// Both timers reset, so the sequence replays on every entry.
        /// </summary>
        public override void enter(State fromState)
        {
            adTimer1.reset();
            adTimer2.reset();
        }

        public override void exit()
        {
        }
        public override void render(GameTime delta)
        {
            Game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            if (adTimer1.hasTriggered())
            {
                // Centres the texture: on a 1280-wide screen, a 400-wide image starts at x 440.
                Game.spriteBatch.Draw(cmulogo, new Vector2(GameInfo.SCREENX / 2 - cmulogo.Width / 2, GameInfo.SCREENY / 2 - cmulogo.Height / 2), Color.White);
                SimpleGraphics.fade(adTimer2);
            }
            else
            {
                Game.spriteBatch.Draw(gcslogo, new Vector2(GameInfo.SCREENX / 2 - gcslogo.Width / 2, GameInfo.SCREENY / 2 - gcslogo.Height / 2), Color.White);
                SimpleGraphics.fade(adTimer1);
            }
            
            Game.spriteBatch.End();
        }
        public override void update(GameTime delta)
        {
            // isDone is set once the second timer triggers; until then, update advances whichever
            // timer is still running.
            if (adTimer2.hasTriggered())
            {
                isDone = true;
            }
            else if (adTimer1.hasTriggered())
            {
                adTimer2.increment(delta);
            }
            else
            {
                adTimer1.increment(delta);
            }
        }
    }
}
