/*
 * Hosts a web view for WAYF sign-in and reports the user name once the token is accepted. On load
 * it opens the site's WAYF page. A navigation to the #/login route is parsed for wayfToken and
 * wayfUsername, and only the token is checked with WayfLoginClient. On success LoginComplete is
 * raised for LoginWindow.
 */
using Microsoft.Toolkit.Wpf.UI.Controls;
using System;
using System.Collections.Specialized;
using System.Windows;
using TalTilWindows.Clients;
using System.Web;

namespace TalTilWindows
{
    public partial class WayfLoginWindow : Window
    {
        public event LoginCompleteHandler LoginComplete;
        public delegate void LoginCompleteHandler(string username);
        public WayfLoginWindow()
        {
            InitializeComponent();
        }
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
            webBrowser.Navigate(Configuration.WEBSITE + "auth/wayf");
        }
        private void WebBrowser_NavigationCompleted(object sender, Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT.WebViewControlNavigationCompletedEventArgs args)
        {
            if (args.IsSuccess)
            {
                Console.WriteLine("Navigation to " + args.Uri.ToString() + " completed successfully.");
            }
        }
        private async void WebBrowser_NavigationStarting(object sender, Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT.WebViewControlNavigationStartingEventArgs args)
        {
            Console.WriteLine("Starting navigation to " + args.Uri.ToString() + ".");
            if (args.Uri.ToString().Contains(Configuration.WEBSITE + "#/login"))
            {
                // Stripping #/login leaves a query such as ?wayfToken=t&wayfUsername=u, which
                // ParseQueryString splits into keys.
                string loginResponse = args.Uri.Fragment.Replace("#/login", "");
                NameValueCollection queryDictionary = HttpUtility.ParseQueryString(loginResponse);
                String token = queryDictionary["wayfToken"];
                String user = queryDictionary["wayfUsername"];

                // Both values must be non-empty. The user name is passed on but not sent for
                // validation, and a failed check leaves the dialog open.
                if (!string.IsNullOrEmpty(queryDictionary["wayfToken"])
                    && !string.IsNullOrEmpty(queryDictionary["wayfUsername"]))
                {
                    var status = await Clients.WayfLoginClient.ValidateAuthentication(token);
                    if (status)
                    {
                        OnLoginComplete(user);
                    }
                }
            }
        }
    }
}
