/*
 * Signs a user in and fetches a pairing code from the REST API. Each public method names a route
 * and passes it to Send, which UniLoginClient and WayfLoginClient also call. Send posts the body
 * as JSON and parses a success reply into T.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TalTilWindows.Models;
using Utils;

namespace TalTilWindows.Clients
{
    class RestClient
    {
        /// <summary>
        /// One HttpClient serves every call. A request that runs past
        /// Configuration.LoginTimeOutMillis throws into Send's catch and gives default(T).
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(Configuration.LoginTimeOutMillis) };

        public static Task<TokenModel> generateToken(User user)
        {
            return Send<TokenModel>(HttpMethod.Post, "api/token", user);
        }

        public static Task<TOTPModel> RegisterToTP(TokenModel token)
        {
            return Send<TOTPModel>(HttpMethod.Post, "api/totp", token);
        }

        // Sends a request to the API, with body as JSON; a refusal or a failure is logged and gives default(T).
        internal static async Task<T> Send<T>(HttpMethod method, string path, object body = null)
        {
            // Only the part before any query string goes into the log, so the user, auth and token
            // values of the validate calls stay out of it: "api/wayf/validate?token=x" logs as
            // "api/wayf/validate".
            string route = path.Split('?')[0];
            try
            {
                var request = new HttpRequestMessage(method, Configuration.API + path);
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                using (var response = await client.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                    }
                    Log.LogMessage("Server refused " + route + ": " + (int)response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                Log.LogMessage("Request to " + route + " failed: " + ex.Message);
            }
            // A refusal and an exception both end here, giving null for TokenModel and TOTPModel
            // and false for bool, so callers can't tell them apart.
            return default(T);
        }
    }
}
