/*
 * Holds static settings for screen size, window mode, bloom and audio, which other code reads and
 * writes directly; the constructor adds nothing, since every field is static.
 */
namespace Moonwalk.Info
{
    class GameInfo
    {
        public GameInfo()
        { }

        //Resolution stuff
        public static int SCREENX = 1280;
        public static int SCREENY = 720;
        public static string GAME_NAME = "MoonWalk";
        public static bool fullscreen = false;
        public static bool BLOOM_ACTIVE = false;

        //Audio stuff
        public static float soundModifier = 100f;
        public static float panModifier = 10f;
        public static float ZOOMSOUNDFALLOFF = 1f;
        public static float SFXVOLUME = 1.0f;
        /// <summary>
        /// Level2 copies this into MediaPlayer.Volume when its music starts.
        /// </summary>
        public static float MUSICVOLUME = 0.4f;
        public static float VOICEVOLUME = 1.0f;
    }
}
