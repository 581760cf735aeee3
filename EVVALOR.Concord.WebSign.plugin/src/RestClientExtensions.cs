using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using RestSharp;

namespace EVVALOR.Concord.WebSign.plugin
{
    internal static class RestClientExtensions
    {
        private static readonly Logger logger = LogManager.GetLogger("RestClientExtensions");

        // WebSign access token, kept between calls
        private static string token;

        /// <summary>
        /// Sends the request with a bearer token from <paramref name="getToken"/>; asks for a new token once
        /// when the server refuses the one kept.
        /// </summary>
        public static RestResponse ExecuteAuthorizedRequest(this RestClient client, RestRequest request, Func<string> getToken)
        {
            if (token == null)
            {
                token = getToken();
            }

            request.AddOrUpdateHeader("Authorization", "Bearer " + token);
            var response = client.Execute(request);

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                logger.Debug("Access token refused, requesting a new one");
                token = getToken();
                request.AddOrUpdateHeader("Authorization", "Bearer " + token);
                response = client.Execute(request);
            }

            return response;
        }

        /// <summary>
        /// Drops the kept token, so that the next request asks for one with the credentials saved now.
        /// </summary>
        public static void ResetToken()
        {
            token = null;
        }

        /// <summary>
        /// The server's message, else the status and the error text.
        /// </summary>
        public static string GetErrorMessage(this RestResponse response)
        {
            if (!string.IsNullOrEmpty(response.Content))
            {
                try
                {
                    var json = JObject.Parse(response.Content);
                    var message = json.GetValue("message", StringComparison.OrdinalIgnoreCase) ?? json.GetValue("error_description", StringComparison.OrdinalIgnoreCase);
                    if (message != null)
                    {
                        return message.ToString();
                    }
                }
                catch (JsonReaderException)
                {
                    // not a JSON object
                }
            }

            return $"{(int)response.StatusCode} {response.StatusDescription} {response.ErrorMessage}".Trim();
        }
    }
}
