// Stand-in for Unity IAP: StandardPurchasingModule. The stand-in store answers every purchase unpaid (failed);
// only code among the tests sets TestPaid, nothing in src/, example/ or stubs/ does.
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule instance;

        /// <summary>
        /// false (default): every purchase fails with PaymentDeclined. true (set by tests only): a purchase succeeds
        /// and goes to the listener's ProcessPurchase with a receipt.
        /// </summary>
        public static bool TestPaid;

        public static StandardPurchasingModule Instance()
        {
            if (instance == null)
            {
                instance = new StandardPurchasingModule();
            }
            return instance;
        }
    }
}
