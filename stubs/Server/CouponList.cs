// Stand-in for the game's coupon server: the coupon codes it knows and the package each one grants. Local test values.
using System.Collections.Generic;

namespace GameServer
{
    public static class CouponList
    {
        /// <summary>
        /// code (XXXX-XXXX-XXXX, as the coupon window accepts) -> package (reward key -> amount), in the keys the game
        /// grants (HardCurrency, SoftCurrency, Experience, Books, FirstPayItem, med_*).
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, double>> Packages = new Dictionary<string, Dictionary<string, double>>
        {
            { "TEST-GEMS-0001", new Dictionary<string, double> { { "HardCurrency", 50 } } },
            { "TEST-COIN-0002", new Dictionary<string, double> { { "SoftCurrency", 1000 }, { "Books", 2 } } }
        };
    }
}
