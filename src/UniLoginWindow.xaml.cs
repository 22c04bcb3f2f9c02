/*
 * Hosts a web view for UniLogin and reports the signed-in user name. On load it navigates to the
 * site's UniLogin page. When the site later redirects to its #/login route, the
 * navigation-starting handler reads auth, user and timestamp from the fragment and asks
 * UniLoginClient to validate them. On success it raises LoginComplete, which LoginWindow handles.
 */
using Microsoft.Toolkit.Wpf.UI.Controls;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Web;

using TalTilWindows.Clients;

namespace TalTilWindows
{
    public partial class UniLoginWindow : Window
    {
        public event LoginCompleteHandler LoginComplete;
        public delegate void LoginCompleteHandler(string username);
        public UniLoginWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Copies the event to a local before the null check, so a handler removed in between is
        /// not invoked as null.
        /// </summary>
        private void OnLoginComplete(string username)
        {
            var handler = LoginComplete;
            if (handler != null)
            {
                handler(username);
            }
        }


        private void WebBrowser_Loaded(object sender, RoutedEventArgs args)
        {
            webBrowser.Navigate(Configuration.WEBSITE + "auth/unilogin");
        }
        private void WebBrowser_NavigationCompleted(object sender, Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT.WebViewControlNavigationCompletedEventArgs args)
        {
            if (args.IsSuccess)
            {
                Console.WriteLine("Navigation to " + args.Uri.ToString() + " completed successfully.");
            }
            else
            {
                Console.WriteLine("Navigation to: " + args.Uri.ToString() + " failed with error " + args.WebErrorStatus.ToString());
            }
        }
        private async void WebBrowser_NavigationStarting(object sender, Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT.WebViewControlNavigationStartingEventArgs args)
        {
            Console.WriteLine("Navigation to " + args.Uri.ToString() + " started.");
            if (args.Uri.ToString().Contains(Configuration.WEBSITE + "#/login"))
            {
                // Example: a fragment #/login?auth=a&user=b&timestamp=c becomes
                // ?auth=a&user=b&timestamp=c, and ParseQueryString drops the leading question
                // mark.
                string loginResponse = args.Uri.Fragment.Replace("#/login", "");
                NameValueCollection queryDictionary = HttpUtility.ParseQueryString(loginResponse);
                String auth = queryDictionary["auth"];
                String user = queryDictionary["user"];
                String timestamp = queryDictionary["timestamp"];
                // All three values must be present. If any is missing, or validation returns
                // false, nothing is raised and the dialog stays open.
                if (!string.IsNullOrEmpty(queryDictionary["auth"])
                    && !string.IsNullOrEmpty(queryDictionary["user"])
                    && !string.IsNullOrEmpty(queryDictionary["timestamp"]))
                {
                    var status = await Clients.UniLoginClient.ValidateAuthentication(user, timestamp, auth);
                    if (status)
                    {
                        OnLoginComplete(user);
                    }
                }
            }
        }
    }
}
