/*
 * Loads the sounds named in soundAssets and plays them by index in response to damage, death and
 * action messages. Each playUpon field is an index into that list, with -1 meaning no sound. A 300
 * ms timer, advanced in update, limits how often sounds start.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Moonwalk {
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "Sound")]
    public class Sound : system
    {
        Ent parent;
        List<SoundEffect> sounds = new List<SoundEffect>();
        public List<string> soundAssets;
        public int playUponDamage = -1;
        public int playUponDeath = -1;
        public int playUponJump = -1;
        public int playUponWalk = -1;
        public int playUponThrow = -1;
        public int playUponPickup = -1;
        public int soundPlaying = -1;
        Timer playTimer = new Timer(300,TimerType.Milliseconds);

        public Sound()
        {
        }

        public override void loadAssets()
        {
            for (int i = 0; i < soundAssets.Count; i++)
            {
                sounds.Add(Game.contentManager.Load<SoundEffect>(soundAssets[i]));
            }
        }

        public override Ent getParent()
        {
            return parent;
        }

        public override void setParent(Ent p)
        {
            parent = p;
        }

        public override void update(GameTime t)
        {
            playTimer.increment(t);
        }

        public override void render(GameTime t)
        {
        }

        public override void die()
        {
            Play(playUponDeath);
        }

        public override string getType()
        {
            return "Sound";
        }

        public void Play(int index)
        {
            // Out-of-range indices, including the default -1, are ignored.
            if(index >= 0 && index < sounds.Count)
            {
                // A sound starts once 300 ms have passed since the last one, or at once if its
                // index is lower than the one last played. With soundPlaying at 3, index 1 plays
                // immediately while index 5 waits for the timer.
                if (playTimer.hasTriggered()||soundPlaying>index)
                {
                    Game.soundManager.playAtRandom(sounds[index], parent.getBody().getPosition(),0.1f);
                    playTimer.reset();
                    soundPlaying = index;
                }
            }
        }

        public override void receiveMessage(Message m)
        {
            if (m.header == "Damage")
            {
                Play(playUponDamage);
            }
            if (m.header == "Action")
            {
                // Action messages carry the action name as a string in values[0]; a name not
                // listed plays nothing.
                string action = (string)m.values[0];
                if (action=="Throw")
                {
                    Play(playUponThrow);
                }
                else if (action == "Pickup")
                {
                    Play(playUponPickup);
                }
                else if (action == "Jump")
                {
                    Play(playUponJump);
                }
                else if (action == "Walk")
                {
                    Play(playUponWalk);
                }
                
            }

        }


    }


}
