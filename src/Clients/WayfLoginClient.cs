/*
 * Calls the WAYF routes through RestClient.Send: one checks the token from the sign-in redirect,
 * the other asks for a user's token with an empty password.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TalTilWindows.Models;

namespace TalTilWindows.Clients
{
    class WayfLoginClient
    {
        public static Task<bool> ValidateAuthentication(string token)
        {
            return RestClient.Send<bool>(HttpMethod.Get, "api/wayf/validate?token=" + Uri.EscapeDataString(token));
        }

        public static Task<TokenModel> GenerateToken(string username)
        {
            return RestClient.Send<TokenModel>(HttpMethod.Post, "api/wayf/token", new User { username = username, password = "" });
        }
    }
}
