using System.Collections;
using Alvario.Modules.Core;

namespace Alvario.Modules.Coupons
{
    /// <summary>
    /// Interface for the coupon module.
    /// </summary>
    public interface ICouponModule : IModule
    {
        /// <summary>
        /// Opens the input window for the coupon module. If you want to open
        /// another window to put the input in, please don't use this method.
        /// </summary>
        void OpenCouponInputWindow();

        /// <summary>
        /// Starts the coupon checking.
        /// </summary>
        void StartCouponChecking();

        /// <summary>
        /// Checks the coupon.
        /// </summary>
        /// <returns>The coupon.</returns>
        IEnumerator CheckCoupon();
    }
}
