namespace Moonwalk {
    /// <summary>
    /// Represents the three teams in combat: Player, Enemy and Neutral.
    /// </summary>
    public enum TeamType {
        /// <summary>
        /// Player is zero, the default for an unset team field.
        /// </summary>
        Player,
        Enemy,
        Neutral,
    }
}
