/*
 * Measures the player's height above the surface of the nearest planet each frame, turns it into a
 * signal strength percentage, and draws a display of that strength, the player's health and the
 * level name. Drifting past maxDistanceFromPlanet reloads the level and shows a lost-signal
 * message. die() starts a one-second delay that then marks the level dead and shows a death
 * message. waitTimer is shared by both messages: it is reset when either one starts, advanced
 * while either one shows, and handed to flashMessage in render to time the text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using Moonwalk.Levels;

namespace Moonwalk
{
    public class GoalManager
    {
        public bool enabled = true;
        public SpriteFont zedfont;

        public float fuel;
        public float fuelNeededForNextLevel;

        public float maxDistanceFromPlanet = 30f;
        private float dist;
        private int strength;
        private Timer waitTimer = new Timer(5000, TimerType.Milliseconds);
        private SoundEffect alarmSound;
        private SoundEffectInstance alarmInstance;

        private Timer deathTimer;
        private bool signalLost;
        private bool isDead;

        public GoalManager()
        {
            zedfont = Game.contentManager.Load<SpriteFont>("ZedFont");
            alarmSound = Game.contentManager.Load<SoundEffect>("alarm");
            alarmInstance = alarmSound.CreateInstance();
        }

        public void update(GameTime delta)
        {

            if (enabled)
            {
                Ent closestPlanet = Game.closestPlanetTo(Game.Player);
                // Subtracting the radius measures from the planet's surface rather than its
                // centre, so dist is zero when standing on a planet of any size.
                dist = Vector2.Distance(closestPlanet.getBody().getPosition(), Game.Player.getBody().getPosition()) - closestPlanet.getBody().getRadius();
                if (dist > maxDistanceFromPlanet)
                {
                    // Drifting too far restarts the level at once; signalLost only drives the
                    // message, and resetting waitTimer opens its five-second window.
                    Level.reloadLevel();
                    signalLost = true;
                    waitTimer.reset();
                }
                // Maps dist linearly to a percentage plus one. With the default limit of 30, dist
                // 0 gives 101, dist 15 gives 51 and dist 30 gives 1. A dist beyond the limit gives
                // values below 1.
                strength = ((int)(((maxDistanceFromPlanet - dist) / maxDistanceFromPlanet) * 100)) + 1;
                // With the default limit, strength drops below 50 once dist passes about 15.3.
                if (strength < 50)
                {
                    alarmInstance.Play();
                }
                else
                {
                    alarmInstance.Stop();
                }
            }

            if (signalLost)
            {
                waitTimer.increment(delta);
                if (waitTimer.hasTriggered())
                {
                    signalLost = false;
                }
            }
            // While the death delay runs, waitTimer is held at zero, so the death message's window
            // starts only when the delay ends.
            if (deathTimer != null)
            {
                deathTimer.increment(delta);
                if (deathTimer.hasTriggered())
                {
                    // Marks both the level and this manager dead, then clears the timer so this
                    // branch runs once per die() call.
                    Level.currentLevel.isDead = true;
                    isDead = true;
                    deathTimer = null;
                }
                waitTimer.reset();
            }
            else
            {
                if (isDead)
                {
                    waitTimer.increment(delta);
                    if (waitTimer.hasTriggered())
                    {
                        isDead = false;
                    }
                }
            }
        }
        public void die()
        {
            waitTimer.reset();
            // A new one-second timer each call, so calling die() again before it fires restarts
            // the delay.
            deathTimer = new Timer(1000f, TimerType.Milliseconds);
        }

        public void render(GameTime delta)
        {
            if (enabled)
            {
                Game.spriteBatch.Begin();
                Color aColor = Color.LimeGreen;
                // Strength of 50 and up is drawn green, 25 to 49 yellow, and below 25 red; the
                // second test overrides the first.
                if (strength < 50)
                {
                    aColor = Color.Yellow;
                }
                if (strength < 25)
                {
                    aColor = Color.Red;
                }
                Game.spriteBatch.DrawString(zedfont, "Signal Strength: " + strength + "%", new Vector2(25, 25), aColor);

                // Health is drawn only if the player has a Health system, rounded to a whole
                // number by the "0" format.
                if(Game.Player.systems.ContainsKey("Health"))
                {
                    float hp = ((Health)Game.Player.systems["Health"]).currentHealth;
                    Game.spriteBatch.DrawString(zedfont, "Health: " + hp.ToString("0"), new Vector2(450, 25), Color.White);
                }

                Game.spriteBatch.DrawString(zedfont, "Level: " + Level.currentLevel.getName(), new Vector2(600, 25), Color.Blue);

                if (signalLost)
                {
                    SimpleGraphics.flashMessage(waitTimer, delta, "\n\nThe signal was lost.\n We presume he drifted off into space.");
                }
                if (isDead)
                {
                    SimpleGraphics.flashMessage(waitTimer, delta, "\n\nHis body was never recovered.");
                }
                Game.spriteBatch.End();
            }
        }


    }
}
