/*
 * Tests the sign-in clients against the local speech server, using the account the server is
 * started with. The password, remembered-token, UNI-Login and WAYF tests each get a token and then
 * a six-digit code, and check that a wrong password, unknown token or changed value gives null or
 * false. SignIn acts as the browser: it submits the sign-in form and reads the query from the
 * redirect's fragment. The last test checks the addresses that the server choice sets.
 */
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using TalTilWindows.Clients;
using TalTilWindows.Models;
using Xunit;

namespace TalTilWindows.Tests
{
    public class LoginClientTests
    {
        // The account that the test script gives the speech server stand-in.
        internal static readonly User Account = new User { username = "anna", password = "hemmelig" };

        public LoginClientTests()
        {
            // Resets the server choice for each test, because ServerChoiceSetsTheAddresses changes
            // it and the tests share it, running one at a time.
            Configuration.setServer(Configuration.SERVER.LOCALHOST);
        }

        [Fact]
        public async Task PasswordLoginGivesTokenAndCode_WrongPasswordGivesNull()
        {
            TokenModel token = await RestClient.generateToken(Account);
            Assert.NotNull(token);
            TOTPModel totp = await RestClient.RegisterToTP(token);
            Assert.Matches("^[0-9]{6}$", totp.totp);

            // The server answers a wrong password with 401, which Send turns into null.
            Assert.Null(await RestClient.generateToken(new User { username = Account.username, password = "forkert" }));
        }

        [Fact]
        public async Task RememberedTokenGivesNewCode_UnknownTokenGivesNull()
        {
            TokenModel token = await RestClient.generateToken(Account);
            TOTPModel first = await RestClient.RegisterToTP(token);

            // A remembered uuid in a new TokenModel is enough to get a new code, which must differ
            // from the first.
            TOTPModel again = await RestClient.RegisterToTP(new TokenModel(token.uuid));
            Assert.Matches("^[0-9]{6}$", again.totp);
            Assert.NotEqual(first.totp, again.totp);

            // A random uuid that the server never issued is refused, so null comes back.
            Assert.Null(await RestClient.RegisterToTP(new TokenModel(Guid.NewGuid().ToString())));
        }

        [Fact]
        public async Task UniLoginRedirectValidates_ChangedAuthDoesNot()
        {
            NameValueCollection login = await SignIn("auth/unilogin?user=bo");

            // The appended digit changes the auth, so its signature no longer matches and
            // validation gives false.
            Assert.False(await UniLoginClient.ValidateAuthentication(login["user"], login["timestamp"], login["auth"] + "0"));
            Assert.True(await UniLoginClient.ValidateAuthentication(login["user"], login["timestamp"], login["auth"]));
            // No password is sent; the server accepts because the validation above marked this
            // user as signed in.
            TokenModel token = await UniLoginClient.GenerateToken(login["user"]);
            Assert.Matches("^[0-9]{6}$", (await RestClient.RegisterToTP(token)).totp);
        }

        [Fact]
        public async Task ClassicUniLoginNeedsTheRightPassword()
        {
            Assert.NotNull(await UniLoginClient.GenerateToken(Account.username, Account.password));
            // A non-empty password is checked against the account; a wrong one gets 401 and so
            // null.
            Assert.Null(await UniLoginClient.GenerateToken(Account.username, "forkert"));
        }

        [Fact]
        public async Task WayfRedirectValidates_ChangedTokenDoesNot()
        {
            NameValueCollection login = await SignIn("auth/wayf?user=bo");

            // The changed token must be tried first: a successful validation uses the token up, so
            // a later check would fail for that reason alone.
            Assert.False(await WayfLoginClient.ValidateAuthentication(login["wayfToken"] + "0"));
            Assert.True(await WayfLoginClient.ValidateAuthentication(login["wayfToken"]));
            TokenModel token = await WayfLoginClient.GenerateToken(login["wayfUsername"]);
            Assert.Matches("^[0-9]{6}$", (await RestClient.RegisterToTP(token)).totp);
        }

        [Fact]
        public void ServerChoiceSetsTheAddresses()
        {
            Assert.Equal("http://localhost/", Configuration.WEBSITE);
            Assert.Equal("http://localhost:8081/", Configuration.API);
            // The socket address uses the tcp scheme, which StompClient turns into ws.
            Assert.Equal("tcp://localhost:80", Configuration.SOCKET);
            Configuration.setServer(Configuration.SERVER.QUATEVIO);
            Assert.Equal("https://speech.example:443/", Configuration.API);
            Configuration.setServer(Configuration.SERVER.LOCALHOST);

            // Addresses set directly are read back exactly as given.
            Configuration.WEBSITE = "http://speech.test/";
            Configuration.API = "http://speech.test:8081/";
            Assert.Equal("http://speech.test/", Configuration.WEBSITE);
            Assert.Equal("http://speech.test:8081/", Configuration.API);
            Configuration.WEBSITE = Configuration.API = null;
        }

        // Submits the sign-in stand-in's form and reads the redirect as UniLoginWindow and WayfLoginWindow read it.
        private static async Task<NameValueCollection> SignIn(string form)
        {
            // Redirects aren't followed, so the Location header of the 302 can be read.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            using (var response = await client.GetAsync(Configuration.WEBSITE + form))
            {
                Uri redirect = response.Headers.Location;
                Assert.Contains(Configuration.WEBSITE + "#/login", redirect.ToString());
                // The query sits in the URL fragment after #/login, so that prefix is cut and the
                // rest parsed: "#/login?user=bo&timestamp=…&auth=…" gives user, timestamp and
                // auth.
                return HttpUtility.ParseQueryString(redirect.Fragment.Replace("#/login", ""));
            }
        }
    }
}
