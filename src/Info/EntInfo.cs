/*
 * Hands out sequential entity IDs from a static counter starting at zero.
 */
namespace Moonwalk.Info
{
    class EntInfo
    {
        public static int numEnts = 0;

        public static int nextID()
        {
            int ret = numEnts;
            numEnts++;
            return ret;
        }
    }
}
