using System;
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
        /// <summary>
        /// environment variable holding the coupon salt, shared with the coupon server
        /// </summary>
        public const string CouponSaltSetting = "GAME_COUPON_SALT";

        /// <summary>
        /// the salt when the setting is not set: a local test value, the coupon server stand-in uses the same default
        /// </summary>
        public const string DefaultCouponSalt = "local-test-coupon-salt";

        private const string TicketUrl = "https://support.example/{0}/reports/{1}?isApp=1&user={2}&server={3}";

        protected CouponModule CouponModule;

        protected int GameId;
        protected string UserId;
        protected string ServerId;

        public static string CouponSalt
        {
            get
            {
                var salt = Environment.GetEnvironmentVariable(CouponSaltSetting);
                return string.IsNullOrEmpty(salt) ? DefaultCouponSalt : salt;
            }
        }

        /// <summary>
        /// gameKey, secret, userName and userLevel are the support system's account data; the ticket page opened by
        /// OpenTicket needs only the game, user and server ids.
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

            CouponModule.SetCouponModule(CouponSalt, gameId, autoSupport);
            CouponModule.Redeemer = this;
            CouponModule.CouponRedeemable -= RedeemCouponPackage;
            CouponModule.CouponRedeemable += RedeemCouponPackage;
        }

        /// <summary>
        /// grants the package of a redeemed coupon (reward key -> amount)
        /// </summary>
        public abstract void RedeemCouponPackage(Dictionary<string, double> package);

        /// <summary>
        /// opens the support form for an error report of the player
        /// </summary>
        public void OpenTicket()
        {
            Debug.Log("[Redeemer: OpenTicket(" + UserId + ")]");
            Application.OpenURL(string.Format(TicketUrl, "en", GameId, UserId, ServerId));
        }
    }
}
