using System;
using System.Net;

namespace UccAPI
{
    /// <summary>
    /// The WebClient the API downloads with (ringing sounds, provisioning files): gives up after a
    /// timeout instead of waiting without end, and sends the server's credentials of the Windows
    /// user.
    /// </summary>
    public class UccWebClient : WebClient
    {
        public UccWebClient()
        {
            UseDefaultCredentials = true;
        }

        /// <summary>Milliseconds a request may take.</summary>
        public int Timeout { get; set; } = 30000;

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = Timeout;
            }
            return request;
        }
    }
}
