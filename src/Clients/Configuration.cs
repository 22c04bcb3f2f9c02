/*
 * Builds the base addresses for the website, REST API and TCP socket from one selected server kind
 * held in static state. Each getter returns its override when one has been set, and otherwise
 * builds the address from the current selection. setServer changes only the selection and logs the
 * resulting addresses. Overrides therefore win over any selection. With CUSTOM selected,
 * CUSTOM_HOST is read at each get, so it can be set before or after setServer.
 */
using Utils;

namespace TalTilWindows.Clients {
    class Configuration {
        /// <summary>
        /// Shared by all three getters; stays QUATEVIO until setServer is called.
        /// </summary>
        private static SERVER SELECTED_SERVER = SERVER.QUATEVIO;

        private static readonly string GARDANOR_ALIAS = "speech.example";
        private static readonly string GARDANOR_TEST_ALIAS = "test.speech.example";
        private static readonly string LOCALHOST = "localhost";
        private static readonly string LOCALHOST_PORT = "8081";
        private static readonly string REST_PORT = "443";
        private static readonly string SOCKET_HOST = "ttw.speech.example";
        private static readonly string SOCKET_PORT = "80";
        public static string CUSTOM_HOST { get; set; }
        /// <summary>
        /// Override backing fields; null means derive from the selection, so setting null restores
        /// the derived address.
        /// </summary>
        private static string website, api, socket;

        public static string WEBSITE
        {
            get
            {
                // An override is returned exactly as set, with no scheme or trailing slash added.
                if (website != null) return website;
                switch (SELECTED_SERVER)
                {
                    case SERVER.QUATEVIO:
                        return "https://" + GARDANOR_ALIAS + "/";
                    case SERVER.QUATEVIO_TEST:
                        return "https://" + GARDANOR_TEST_ALIAS + "/";
                    case SERVER.LOCALHOST:
                        return "http://" + LOCALHOST + "/";
                    case SERVER.CUSTOM:
                        // The custom website uses plain http, unlike the https server kinds.
                        return "http://" + CUSTOM_HOST + "/";
                    default:
                        return "https://" + GARDANOR_ALIAS + "/";
                }
            }
            set { website = value; }
        }

        public static string API
        {
            get
            {
                if (api != null) return api;
                switch (SELECTED_SERVER)
                {
                    case SERVER.QUATEVIO:
                        return "https://" + GARDANOR_ALIAS + ":" + REST_PORT + "/";
                    case SERVER.QUATEVIO_TEST:
                        return "https://" + GARDANOR_TEST_ALIAS + ":" + REST_PORT + "/";
                    case SERVER.LOCALHOST:
                        return "http://" + LOCALHOST + ":" + LOCALHOST_PORT + "/";
                    case SERVER.CUSTOM:
                        return "http://" + CUSTOM_HOST + ":" + REST_PORT + "/";
                    default:
                        return "https://" + GARDANOR_ALIAS + ":" + REST_PORT + "/";
                }
            }
            set { api = value; }
        }

        public static string SOCKET
        {
            get
            {
                if (socket != null) return socket;
                // There is no QUATEVIO_TEST case, so the test selection falls to default and uses
                // the same socket host as QUATEVIO.
                switch (SELECTED_SERVER)
                {
                    case SERVER.QUATEVIO:
                        return "tcp://" + SOCKET_HOST + ":" + SOCKET_PORT;
                    case SERVER.LOCALHOST:
                        return "tcp://" + LOCALHOST + ":" + SOCKET_PORT;
                    case SERVER.CUSTOM:
                        return "tcp://" + CUSTOM_HOST + ":" + SOCKET_PORT;
                    default:
                        return "tcp://" + SOCKET_HOST + ":" + SOCKET_PORT;
                }
            }

            set { socket = value; }
        }

        public static string SOCKET_TOPIC = "/messages/queue/";
        public static int LoginTimeOutMillis = 4000;

        public static string WEBSOCKET_ENDPOINT = "/api/speech/websocket";
        public static string StompListener = "/topic";



        /// <summary>
        /// The explicit numbers let a cast integer map to a server kind.
        /// </summary>
        public enum SERVER { LOCALHOST=0, QUATEVIO=1, QUATEVIO_TEST=2, CUSTOM = 3 };

        public static void setServer(SERVER server)
        {
            // Only named values are copied; an undefined cast value leaves the current selection
            // unchanged.
            switch (server)
            {
                case SERVER.LOCALHOST: SELECTED_SERVER = SERVER.LOCALHOST; break;
                case SERVER.QUATEVIO: SELECTED_SERVER = SERVER.QUATEVIO; break;
                case SERVER.QUATEVIO_TEST: SELECTED_SERVER = SERVER.QUATEVIO_TEST; break;
                case SERVER.CUSTOM: SELECTED_SERVER = SERVER.CUSTOM; break;
            }

            Log.LogMessage("Set server to: " + SELECTED_SERVER);
            // These read the getters, so the log shows an override rather than the selection
            // whenever one is set.
            Log.LogMessage("Set API to: " + API);
            Log.LogMessage("Set socket to: " + SOCKET);
        }
    }
}
