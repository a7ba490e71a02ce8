// Stand-in for the Unity engine's networking: DownloadHandler, the received body of a UnityWebRequest.
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        /// <summary>
        /// the exchange of the request, set when it is sent
        /// </summary>
        internal HttpExchange Exchange;

        public string text
        {
            get { return Exchange != null && Exchange.IsDone ? Encoding.UTF8.GetString(Exchange.Body) : string.Empty; }
        }
    }
}
