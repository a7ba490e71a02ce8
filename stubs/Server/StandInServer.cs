// Stand-in for the game's servers: answers, from the request alone, the time request
// (src/PelnoLor/Core/TimeRequest.cs), the coupon check (src/Alvario/Modules/Coupons/CouponModule.cs) and the payment
// validation (src/Alvario/Modules/Payment/PaymentModule.cs), on the paths the game's URLs name, and prints the error
// reports sent to the log server (src/Alvario/Modules/ExceptionHandler/ExceptionHandlerModule.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GameServer
{
    public class StandInServer : IDisposable
    {
        public const string DefaultAddress = "127.0.0.1:8642";

        public const string TimePath = "/trans/dungeonMatchTimer.php";
        public const string CouponPath = "/coupon-system/src/compare.php";
        public const string PaymentPath = "/mobile/mobilepay.php";
        public const string GelfPath = "/gelf";

        // the salt of the coupon hash, the placeholder that src/PelnoLor/UI/CouponRedeemItem.cs hands in
        private const string CouponSalt = "SECRET_PLACEHOLDER";

        // the salt and key of the payment hash, as src/Alvario/Modules/Payment/PaymentModule.cs holds them
        private const string PaymentHashSalt = "YOUR_HASH_SALT";
        private const string PaymentSecretKey = "YOUR_SECRET_KEY";

        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> redeemedCodes = new HashSet<string>();

        /// <summary>
        /// false (default): every payment is answered unpaid (Result ERROR). true (set by tests only): a payment whose
        /// hash is right is answered OK.
        /// </summary>
        public bool TestPaid;

        public StandInServer(string address)
        {
            listener.Prefixes.Add("http://" + address + "/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var status = 200;
            string body;
            try
            {
                var path = request.Url.AbsolutePath;
                if (path == TimePath)
                {
                    body = AnswerTime();
                }
                else if (path == CouponPath)
                {
                    body = AnswerCoupon(request);
                }
                else if (path == PaymentPath)
                {
                    body = AnswerPayment(request);
                }
                else if (path == GelfPath)
                {
                    status = 202;
                    body = AnswerGelf(request);
                }
                else if (path == "/")
                {
                    body = "ok";
                }
                else
                {
                    status = 404;
                    body = "not found";
                }
            }
            catch (Exception e)
            {
                status = 500;
                body = e.Message;
            }

            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + status + " " + body);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = body.StartsWith("{") ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// the current UTC time as the fields of PelnoLor.Core.TimeStamp
        /// </summary>
        private static string AnswerTime()
        {
            var now = DateTime.UtcNow;
            return JsonSerializer.Serialize(new Dictionary<string, int>
            {
                { "d", now.Day }, { "m", now.Month }, { "y", now.Year }, { "h", now.Hour }, { "i", now.Minute }, { "s", now.Second }
            });
        }

        /// <summary>
        /// GET ?id=&os=&code=&hash= with hash = md5(code + "_" + salt); answers state, message, package (on success) and
        /// values, the fields CouponModule.CheckCoupon parses.
        /// </summary>
        private string AnswerCoupon(HttpListenerRequest request)
        {
            var code = request.QueryString["code"] ?? string.Empty;
            var hash = request.QueryString["hash"] ?? string.Empty;
            int id;
            int.TryParse(request.QueryString["id"], out id);
            var lang = request.UserLanguages != null && request.UserLanguages.Length > 0 && request.UserLanguages[0].Length >= 2
                ? request.UserLanguages[0].Substring(0, 2) : "en";

            var answer = new Dictionary<string, object>();
            Dictionary<string, double> package;
            if (!string.Equals(hash, Md5(code + "_" + CouponSalt), StringComparison.OrdinalIgnoreCase))
            {
                answer["state"] = "error";
                answer["message"] = "The request could not be verified.";
            }
            else if (!CouponList.Packages.TryGetValue(code.ToUpperInvariant(), out package))
            {
                answer["state"] = "warning";
                answer["message"] = "This code is not valid.";
            }
            else
            {
                bool firstTime;
                lock (redeemedCodes)
                {
                    firstTime = redeemedCodes.Add(code.ToUpperInvariant());
                }

                if (firstTime)
                {
                    answer["state"] = "success";
                    answer["message"] = "The code was redeemed.";
                    answer["package"] = package;
                }
                else
                {
                    answer["state"] = "warning";
                    answer["message"] = "This code has already been redeemed.";
                }
            }

            answer["values"] = new Dictionary<string, object>
            {
                { "os", request.QueryString["os"] ?? string.Empty }, { "code", code }, { "hash", hash }, { "lang", lang }, { "id", id }
            };
            return JsonSerializer.Serialize(answer);
        }

        /// <summary>
        /// POST form of PaymentModule.BuildParams; the hash is md5(salt + key + user + game + land + server + payart +
        /// packid + receipt_id) (or the newer field names country, payMethod, packageId). Answers Result/ErrorCode/Message: OK
        /// only when a test has set TestPaid and the hash is right.
        /// </summary>
        private string AnswerPayment(HttpListenerRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                form[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : string.Empty;
            }

            Func<string, string, string> field = (oldName, newName) =>
            {
                string value;
                return form.TryGetValue(oldName, out value) || form.TryGetValue(newName, out value) ? value : string.Empty;
            };

            var expected = Md5(PaymentHashSalt + PaymentSecretKey + field("user", "user") + field("game", "game") +
                field("land", "country") + field("server", "server") + field("payart", "payMethod") +
                field("packid", "packageId") + field("receipt_id", "receipt_id"));

            var valid = TestPaid && string.Equals(expected, field("hash", "hash"), StringComparison.OrdinalIgnoreCase) &&
                field("request", "request").Length > 0;
            return JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "Result", valid ? "OK" : "ERROR" },
                { "ErrorCode", string.Empty },
                { "Message", valid ? "The payment is valid." : "The payment could not be verified." }
            });
        }

        /// <summary>
        /// POST of a GELF message (JSON): prints it; Graylog answers 202 with an empty body
        /// </summary>
        private static string AnswerGelf(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                Console.WriteLine("Log report: " + reader.ReadToEnd());
            }
            return string.Empty;
        }

        private static string Md5(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }
    }
}
