using System.Collections.Generic;
using UnityEngine;
using Alvario.Modules.Core;

namespace Alvario.Modules.Coupons
{
    /// <summary>
    /// Base of the game's coupon redeem item: sets up the coupon module (registers it if needed, hands it the salt,
    /// game id and support mode), receives the redeemed packages and opens a support ticket on request.
    /// </summary>
    public abstract class Redeemer : MonoBehaviour
    {
        private const string TicketUrl = "https://support.example/{0}/reports/{1}?isApp=1&user={2}&server={3}";

        protected CouponModule CouponModule;

        protected int GameId;
        protected string UserId;
        protected string ServerId;

        /// <summary>
        /// The secret is the coupon hash's salt; gameKey, userName and userLevel are the support system's account data,
        /// the ticket page opened by OpenTicket needs only the game, user and server ids.
        /// </summary>
        public void Initialize(int gameId, string userId, string gameKey, string secret, bool autoSupport, string serverId, string userName, string userLevel)
        {
            GameId = gameId;
            UserId = userId;
            ServerId = serverId;

            CouponModule = ModuleManager.GetModule<CouponModule>();
            if (CouponModule == null)
            {
                CouponModule = ModuleManager.RegisterModule<CouponModule>();
            }

            CouponModule.SetCouponModule(secret, gameId, autoSupport);
            CouponModule.Redeemer = this;
            CouponModule.CouponRedeemable -= RedeemCouponPackage;
            CouponModule.CouponRedeemable += RedeemCouponPackage;
        }

        /// <summary>
        /// Grants the package of a redeemed coupon (reward key -> amount)
        /// </summary>
        public abstract void RedeemCouponPackage(Dictionary<string, double> package);

        /// <summary>
        /// Opens the support form for an error report of the player
        /// </summary>
        public void OpenTicket()
        {
            Debug.Log("[Redeemer: OpenTicket(" + UserId + ")]");
            Application.OpenURL(string.Format(TicketUrl, "en", GameId, UserId, ServerId));
        }
    }
}
