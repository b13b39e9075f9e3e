/*
 * Holds the world/screen scale factors and the collision filter bits. Each team has one category
 * bit, and COLLISION_MASK_BITS lists, in bit order, which categories each team collides with.
 */
namespace Moonwalk.Info
{
    class WorldInfo
    {
        public static float SCREEN_TO_WORLD = .01f;
        public static float WORLD_TO_SCREEN = 100f;

        public static ushort PLAYER_MASK = 0x0001;
        public static ushort ENEMY_MASK = 0x0002;
        public static ushort GROUND_MASK = 0x0004;
        public static ushort ITEM_MASK = 0x0008;
        public static ushort NPC_MASK = 0x0010;
        public static ushort SENSOR_MASK = 0x0020;
        public static ushort[] COLLISION_MASK_BITS = new ushort[]{
            (ushort)(PLAYER_MASK | GROUND_MASK | ITEM_MASK | SENSOR_MASK),//py
            (ushort)(GROUND_MASK | ENEMY_MASK | ITEM_MASK|SENSOR_MASK), // e  
            (ushort)(PLAYER_MASK | ENEMY_MASK | ITEM_MASK | GROUND_MASK | NPC_MASK|SENSOR_MASK), // grnd  
            (ushort)(PLAYER_MASK | ENEMY_MASK | GROUND_MASK|SENSOR_MASK), // i
            (ushort)(GROUND_MASK | SENSOR_MASK ), // npc
            (ushort)(PLAYER_MASK | ENEMY_MASK | ITEM_MASK | NPC_MASK | GROUND_MASK) // sensor
            };

        /// <summary>
        /// Counts right shifts until the value is 1 or 0, which gives the index of the highest set
        /// bit. ENEMY_MASK 0x0002 shifts once and picks entry 1; SENSOR_MASK 0x0020 shifts five
        /// times and picks entry 5. A team of 0 or 1 picks entry 0.
        /// </summary>
        public static ushort getMaskBits(ushort team)
        {
            int counter = 0;
            while (team > 1)
            {
                team = (ushort)(team >> 1);
                counter++;
            }
            return COLLISION_MASK_BITS[counter];
        }
    }
}
