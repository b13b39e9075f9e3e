namespace Moonwalk.Levels
{
    /// <summary>
    /// Plays as Level2 does, on its own map: collect the part, then touch the ship.
    /// </summary>
    class Level4 : Level2
    {
        protected override string mapFile { get { return "Maps/level4.xml"; } }
    }
}
