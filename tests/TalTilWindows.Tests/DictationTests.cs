/*
 * Runs the whole dictation path against the local speech server. It signs in, gets a pairing code,
 * shows a focused text box on its own thread, and posts text as the phone would, checking that
 * StompClient writes it into the box. It then checks that delivery still works after a restart,
 * and that a wrong code, a closed connection or a wss address gets NotFound.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using TalTilWindows.Clients;
using TalTilWindows.Models;
using Xunit;

namespace TalTilWindows.Tests
{
    public class DictationTests
    {
        private static readonly HttpClient phone = new HttpClient();

        public DictationTests()
        {
            Configuration.setServer(Configuration.SERVER.LOCALHOST);
        }

        [Fact]
        public async Task PhoneTextIsTypedIntoTheFocusedField()
        {
            TokenModel token = await RestClient.generateToken(LoginClientTests.Account);
            string code = (await RestClient.RegisterToTP(token)).totp;
            TextBox field = ShowFocusedTextBox();

            // With a null Animator, Connect skips the speech fade.
            var stompClient = new StompClient(LoginClientTests.Account, token.uuid, new FocusChangeClient(), null);
            await Dictate(code, "hej");
            await Dictate(code, "med");
            await WaitForText(field, "hej med");

            // Aborts the socket and connects again; Dictate's retries cover the time before the
            // new subscription is made.
            stompClient.RestartConnection();
            await Task.Delay(300);
            await Dictate(code, "dig");
            await WaitForText(field, "hej med dig");

            // Adds one to the code and wraps 999999 to 000000, so the result always differs from
            // the real code: 041236 gives 041237.
            string wrongCode = ((int.Parse(code) + 1) % 1000000).ToString("D6");
            Assert.Equal(HttpStatusCode.NotFound, await Post(wrongCode, "aldrig"));
            await Task.Delay(500);
            // The half-second wait gives any wrongly delivered text time to appear before the box
            // is read.
            Assert.Equal("hej med dig", Read(field));

            stompClient.Disconnect();
            await Task.Delay(300);
            // After Disconnect the server has no subscriber for the token, so the post reaches no
            // one and gets NotFound.
            Assert.Equal(HttpStatusCode.NotFound, await Post(code, "farvel"));

            // An encrypted socket address is not reached over a plain websocket.
            Configuration.SOCKET = "wss://localhost:80";
            stompClient.RestartConnection();
            await Task.Delay(500);
            Assert.Equal(HttpStatusCode.NotFound, await Post(code, "farvel"));
            Configuration.SOCKET = null;
        }

        // Posts as the phone until the client has subscribed, then the text must be taken.
        private static async Task Dictate(string code, string text)
        {
            HttpStatusCode status = HttpStatusCode.NotFound;
            // Makes up to 50 tries, 200 ms apart (about ten seconds), while NotFound shows that no
            // client has subscribed yet; any other status stops the loop and must be OK.
            for (int i = 0; i < 50 && status == HttpStatusCode.NotFound; i++)
            {
                status = await Post(code, text);
                await Task.Delay(status == HttpStatusCode.NotFound ? 200 : 0);
            }
            Assert.Equal(HttpStatusCode.OK, status);
        }

        private static async Task<HttpStatusCode> Post(string code, string text)
        {
            var body = new StringContent(JsonConvert.SerializeObject(new { totp = code, text }), Encoding.UTF8, "application/json");
            using (var response = await phone.PostAsync(Configuration.API + "api/speech", body))
            {
                return response.StatusCode;
            }
        }

        private static async Task WaitForText(TextBox field, string text)
        {
            for (int i = 0; i < 50 && Read(field) != text; i++)
            {
                await Task.Delay(200);
            }
            Assert.Equal(text, Read(field));
        }

        private static string Read(TextBox field)
        {
            // Reads the text through Invoke on the box's UI thread, as WinForms controls require,
            // and trims it so spaces at either end don't count.
            return ((string)field.Invoke(new Func<string>(() => field.Text))).Trim();
        }

        // A window of another program with the focus in its input field.
        private static TextBox ShowFocusedTextBox()
        {
            TextBox field = null;
            var shown = new ManualResetEventSlim();
            // Runs the form's message loop on an STA background thread, so the test thread stays
            // free and the thread ends with the test process.
            var ui = new Thread(() =>
            {
                var form = new Form();
                field = new TextBox();
                form.Controls.Add(field);
                // Focus is set only once the form is shown and active; setting shown then releases
                // the test, which waits up to ten seconds.
                form.Shown += (sender, e) => { form.Activate(); field.Focus(); shown.Set(); };
                Application.Run(form);
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.Wait(10000));
            return field;
        }
    }
}
