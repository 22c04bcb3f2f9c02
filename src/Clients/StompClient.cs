/*
 * Opens a websocket, signs in over STOMP with the user name and pairing token, subscribes to that
 * token's topic, and passes the body of each MESSAGE frame to the FocusChangeClient. The
 * constructor starts Connect on a thread-pool task at once; RestartConnection aborts the current
 * socket and starts a new Connect. Each websocket text message carries one frame, and Send ends it
 * with a NUL.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalTilWindows.Helpers;
using TalTilWindows.Models;
using Utils;

namespace TalTilWindows.Clients
{
    // Receives the text dictated on the phone for this pairing over STOMP on a websocket.
    class StompClient
    {
        private readonly User user;
        private readonly string pairingToken;
        private readonly FocusChangeClient focusClient;
        private readonly Animator animator;
        /// <summary>
        /// Each Connect replaces this, and Disconnect reads it; aborting makes the old loop's
        /// pending ReceiveAsync throw, which ends that loop in its catch.
        /// </summary>
        private ClientWebSocket socket;

        public StompClient(User user, string pairingToken, FocusChangeClient focusClient, Animator animator)
        {
            this.user = user;
            this.pairingToken = pairingToken;
            this.focusClient = focusClient;
            this.animator = animator;
            Task.Run(Connect);
        }

        public void RestartConnection()
        {
            Log.LogMessage("Restarting STOMP connection");
            Disconnect();
            Task.Run(Connect);
        }

        public void Disconnect()
        {
            socket?.Abort();
        }

        private async Task Connect()
        {
            var ws = new ClientWebSocket();
            socket = ws;
            try
            {
                var server = new Uri(Configuration.SOCKET);
                string scheme = server.Scheme == "wss" || server.Scheme == "https" || server.Scheme == "ssl" ? "wss://" : "ws://";
                await ws.ConnectAsync(new Uri(scheme + server.Host + ":" + server.Port + Configuration.WEBSOCKET_ENDPOINT), CancellationToken.None);
                await Send(ws, "CONNECT\naccept-version:1.2\nhost:" + server.Host + "\nlogin:" + user.username + "\npasscode:" + pairingToken + "\n\n");
                string frame = await Receive(ws);
                // Null means the server closed before answering; any other frame, such as ERROR,
                // ends Connect with no retry.
                if (frame == null || !frame.StartsWith("CONNECTED"))
                {
                    Log.LogMessage("STOMP connection refused: " + frame);
                    return;
                }
                await Send(ws, "SUBSCRIBE\nid:0\ndestination:" + Configuration.StompListener + Configuration.SOCKET_TOPIC + pairingToken + "\n\n");
                Log.LogMessage("STOMP connected");
                // Loops until the server closes and Receive gives null, or until the socket fails
                // or is aborted and throws into the catch.
                while ((frame = await Receive(ws)) != null)
                {
                    int bodyStart = frame.IndexOf("\n\n");
                    if (frame.StartsWith("MESSAGE") && bodyStart >= 0)
                    {
                        if (animator != null)
                        {
                            animateSpeech();
                        }
                        focusClient.writeText(frame.Substring(bodyStart + 2));
                    }
                }
                Log.LogMessage("STOMP connection closed");
            }
            catch (Exception ex)
            {
                Log.LogMessage("STOMP connection lost: " + ex.Message);
            }
        }

        private void animateSpeech()
        {
            animator.animateSpeech();
        }

        private static Task Send(ClientWebSocket ws, string frame)
        {
            var bytes = Encoding.UTF8.GetBytes(frame + "\0");
            return ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        // One STOMP frame a websocket message; null once the server closes.
        private static async Task<string> Receive(ClientWebSocket ws)
        {
            // A message longer than 4096 bytes arrives in pieces, which are gathered until
            // EndOfMessage; a Close at any point gives null and drops what was read.
            var buffer = new byte[4096];
            using (var frame = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return null;
                    }
                    frame.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                // Decoding waits until every piece is in, so a UTF-8 character split across two
                // reads stays whole; then trailing NULs are cut.
                return Encoding.UTF8.GetString(frame.ToArray()).TrimEnd('\0');
            }
        }
    }
}
