/*
 * Calls the UNI-Login routes through RestClient.Send. ValidateAuthentication checks the user,
 * timestamp and auth from the sign-in redirect, and GenerateToken asks for a token, with or
 * without a password.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TalTilWindows.Models;

namespace TalTilWindows.Clients
{
    class UniLoginClient
    {
        public static Task<bool> ValidateAuthentication(string user, string timestamp, string auth)
        {
            // Each value is escaped, so a & or + inside it can't break the query.
            return RestClient.Send<bool>(HttpMethod.Get, "api/unilogin/validate?user=" + Uri.EscapeDataString(user)
                + "&timestamp=" + Uri.EscapeDataString(timestamp) + "&auth=" + Uri.EscapeDataString(auth));
        }

        public static Task<TokenModel> GenerateToken(string username)
        {
            return GenerateToken(username, "");
        }

        public static Task<TokenModel> GenerateToken(string username, string password)
        {
            return RestClient.Send<TokenModel>(HttpMethod.Post, "api/unilogin/token", new User { username = username, password = password });
        }
    }
}
