/*
 * Lets a player redeem a coupon code. It opens a CouponWindow prefab, builds a GET query from the
 * game ID, platform, code and an MD5 hex of code plus salt, and fetches it in a coroutine. The
 * state in the JSON reply picks the message shown in the window, and on success the package is
 * passed to CouponRedeemable. SetCouponModule and OnRegister, which creates the MD5 instance, must
 * run before a check, and OpenCouponInputWindow before StartCouponChecking. checkRoutine lets only
 * one check run at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Alvario.Modules.Core;

namespace Alvario.Modules.Coupons
{
    public class CouponModule : MonoBehaviour, ICouponModule, IModule
    {
        public delegate void CouponEvent();
        /// <summary>
        /// Raised before the window is created; CouponWindow raises OnCloseCouponWindow when the
        /// window is closed.
        /// </summary>
        public CouponEvent OnOpenCouponWindow;
        public CouponEvent OnCloseCouponWindow;

        public delegate void RedeemableEvent(Dictionary<string, double> package);
        /// <summary>
        /// Receives the package from a success reply, which is null when the reply has no package
        /// key.
        /// </summary>
        public RedeemableEvent CouponRedeemable;
        
        const string url = "http://coupons.example/coupon-system/src/compare.php?";
        /// <summary>
        /// Appended to the code after an underscore before hashing; for example, code
        /// AB12-CD34-EF56 with salt s hashes "AB12-CD34-EF56_s".
        /// </summary>
        public string CouponSalt;
        public int PaymentGameID;
        public Redeemer Redeemer;
        private string request;
        /// <summary>
        /// Non-null while CheckCoupon runs; it is reset after a request error and when the
        /// coroutine ends normally.
        /// </summary>
        private Coroutine checkRoutine;
        private Coupon coupon;
        /// <summary>
        /// Created in OnRegister, and GetMd5Hash needs it, so registration must happen first.
        /// </summary>
        private MD5 hash;
        private CouponWindow window;
        private bool autoSupport;

        public void SetCouponModule(string couponSalt, int paymentGameID, bool autoSupport)
        {
            CouponSalt = couponSalt;
            PaymentGameID = paymentGameID;
            this.autoSupport = autoSupport;
        }

        public void OnGameInitialized() { }

        public void OnRegister()
        {
            hash = MD5.Create();
        }

        public void Dispose() { }

        public void OpenCouponInputWindow()
        {
            if (OnOpenCouponWindow != null)
                OnOpenCouponWindow();

            // Loads the prefab named CouponWindow from a Resources folder and keeps the new
            // instance, which StartCouponChecking and CheckCoupon use.
            window = GameObject.Instantiate(Resources.Load<CouponWindow>("CouponWindow"));
            window.transform.SetAsLastSibling();
            window.SetWindow();
        }

        public void StartCouponChecking()
        {
            // Without an open window there is no code to read and nowhere to show the result.
            if (window == null) return;
            
            string code = window.InputField.text;

            Debug.Log("[CouponModule: StartCouponChecking(" + code + ")]");

            // Rebuilt from the base URL on each call; CheckCoupon reads this field, so it must be
            // complete before the coroutine starts.
            request = url;
            
            request += "id=" + PaymentGameID.ToString();

            if (Application.platform == RuntimePlatform.Android)
            {
                request += "&os=android";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                request += "&os=ios";
            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                request += "&os=windows";
            }
            else
            {
                // Other platforms, such as the macOS editor, stop here with no request and no
                // message.
                return;
            }

            // The code goes into the query as typed; CouponWindow enables sending only for the
            // XXXX-XXXX-XXXX alphanumeric shape.
            request += "&code=" + code + "&hash=" + GetMd5Hash(code + "_" + CouponSalt);
            Debug.Log("[CouponModule: requesting(" + request + ")]");
            if (checkRoutine == null)
            {
                checkRoutine = StartCoroutine(CheckCoupon());
            }
            else
            {
                // A second press during a check only changes the message, because the running
                // check already built its request from the earlier value.
                window.MessageText.text = "Currently checking.";
            }
        }

        public IEnumerator CheckCoupon()
        {
            Debug.Log("[CouponModule: CheckCoupon START]");
            WWW couponData = new WWW(request);

            // Yielding the WWW resumes this coroutine once the download finishes.
            yield return couponData;

            // On a transport error the routine frees checkRoutine and ends without changing the
            // window message.
            if (couponData.error != null && couponData.error != string.Empty)
            {
                checkRoutine = null;

                Debug.Log(request);
                Debug.Log("Coupon Data Error: " + couponData.error);
                yield break;
            }

            if(!string.IsNullOrEmpty(couponData.text))
            {
                Debug.Log("[CouponModule: Deserialize(" + couponData.text + ")]");

                // The reply must carry state, message and a values object with os, code, hash,
                // lang and id; package is optional.
                JObject resultObject = JsonConvert.DeserializeObject<JObject>(couponData.text);

                coupon = new Coupon();
                coupon.State = resultObject.GetValue("state").ToString();
                coupon.Message = resultObject.GetValue("message").ToString();

                JToken packageToken;

                if(resultObject.TryGetValue("package", out packageToken))
                {
                    coupon.Package = JsonConvert.DeserializeObject<Dictionary<string, double>>(packageToken.ToString());
                }
                JObject valuesObject = JsonConvert.DeserializeObject<JObject>(resultObject.GetValue("values").ToString());
                Values values = new Values();
                values.OS = valuesObject.GetValue("os").ToString();
                values.Code = valuesObject.GetValue("code").ToString();
                values.Hash = valuesObject.GetValue("hash").ToString();
                values.Lang = valuesObject.GetValue("lang").ToString();
                // Parsed with int.Parse, so a non-integer id throws.
                values.ID = int.Parse(valuesObject.GetValue("id").ToString());
                coupon.Values = values;

                Debug.Log(couponData.text);
            }

            // With an empty body no new Coupon is built, so this reads the one left from an
            // earlier check, or null if there was none.
            switch (coupon.State)
            {
                case "success":
                    window.MessageText.text = "Success, you redeemed your code. You can close the window now.";
                    if (CouponRedeemable != null)
                        CouponRedeemable(coupon.Package);
                    break;
                case "warning":
                    window.MessageText.text = coupon.Message; //was not valid, or already redeemed.
                    break;
                case "error":
                    //bad times
                    if (autoSupport)
                    {
                        window.MessageText.text = coupon.Message + "\n Would you like to send an error report?";
                        // Turns the send button into an error-report button that calls
                        // Redeemer.OpenTicket.
                        window.SetSendButtonAsErrorSendButton();
                    }
                    else
                    {
                        window.MessageText.text = coupon.Message;
                    }
                    break;
                // Any other state leaves the window message unchanged.
                default:
                    //bad bad times for everyone
                    break;
            }

            checkRoutine = null;

            Debug.Log("[CouponModule: CheckCoupon END]");
        }

        public string GetMd5Hash(string input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" gives two lower-case hex digits per byte, so the 16-byte MD5 becomes 32
                // characters; for example, byte 0x0A becomes "0a".
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /*
         * Coupon Serialize - DO NOT USE
         */
        private class Coupon
        {
            public string State;
            public string Message;
            public Dictionary<string, double> Package;
            public Values Values;
        }
        /*
         * Values of Coupon string - DO NOT USE
         */
        public class Values
        {
            /// <summary>
            /// Filled from the reply's values object and stored on coupon, but not read back
            /// anywhere in this class.
            /// </summary>
            public string OS;
            public string Code;
            public string Hash;
            public string Lang;
            public int ID;
        }
    }
}
