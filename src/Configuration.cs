/*
 * Holds the player's display, effect and volume settings as an XML-serializable object. Init
 * copies them into the GameInfo statics and, when the bloom and scrolling background objects
 * already exist, switches those objects to match.
 */
using Moonwalk.Info;
using Microsoft.Xna.Framework;
using System;
using System.Xml.Serialization;
namespace Moonwalk
{
    [Serializable]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "Configuration")]
    public class Configuration
    {
        public bool fullscreen = false;
        /// <summary>
        /// Defaults to whatever GameInfo.SCREENX and SCREENY hold when the object is created.
        /// </summary>
        public Vector2 screenSize = new Vector2(GameInfo.SCREENX, GameInfo.SCREENY);
        public bool bloomOn = true;
        public bool scrollingBackgroundOn = true;
        public float SFXVolume = 1;
        public float MusicVolume = 1;
        public float VoiceVolume = 1;

        public Configuration()
        {
        }

        public void Init()
        {
            GameInfo.SCREENX = (int)screenSize.X;
            GameInfo.SCREENY = (int)screenSize.Y;
            GameInfo.SFXVOLUME = SFXVolume;
            GameInfo.MUSICVOLUME = MusicVolume;
            GameInfo.VOICEVOLUME = VoiceVolume;
            GameInfo.fullscreen = fullscreen;
            // Game.Draw draws the bloom while BLOOM_ACTIVE is set, and the B key flips it.
            GameInfo.BLOOM_ACTIVE = bloomOn;
            // These null checks let Init run before the objects exist; in that case only the
            // GameInfo values are set.
            if (Game.bloom != null)
            {
                Game.bloom.Enabled = bloomOn;
                Game.bloom.Visible = bloomOn;
            }
            if (Game.scrollingBackground != null)
            {
                Game.scrollingBackground.enabled = scrollingBackgroundOn;
            }
        }
    }
}
