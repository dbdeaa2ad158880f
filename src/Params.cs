/*
 * Static tuning values that the base code reads for shipping revenue, upgrade limits and monthly
 * exploration income.
 */
namespace SellingSpace
{
    class Params
    {
        public Params()
        {
        }

        public static double baseRevFromShipping = 12500;
        /// <summary>
        /// Once a base's upgrade count reaches this, monthly() clears its goal and assigns no new
        /// one.
        /// </summary>
        public static int nBaseUpgrades = 3;
        /// <summary>
        /// Monthly exploration income is this times (explore upgrades + 1), so one upgrade gives
        /// 40000 * 2 = 80000.
        /// </summary>
        public static int baseExploreRev = 40000;
        public static int roverPrice = 10000;
        public static int nStationUpgrades = 3;
        public static int[] stationValues = { 100000, 150000, 225000, 300000 };
    }
}
