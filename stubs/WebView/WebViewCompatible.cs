// Stand-in for the WebView control of the package Microsoft.Toolkit.Wpf.UI.Controls.WebView (not served here):
// it hosts WPF's own WebBrowser and raises NavigationStarting and NavigationCompleted from its navigations.
using System;
using System.Windows.Controls;
using Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT;

namespace Microsoft.Toolkit.Wpf.UI.Controls
{
    public class WebViewCompatible : ContentControl
    {
        private readonly WebBrowser browser = new WebBrowser();

        public event EventHandler<WebViewControlNavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<WebViewControlNavigationCompletedEventArgs> NavigationCompleted;

        public WebViewCompatible()
        {
            Content = browser;
            browser.Navigating += (sender, e) => NavigationStarting?.Invoke(this, new WebViewControlNavigationStartingEventArgs(e.Uri));
            browser.LoadCompleted += (sender, e) => NavigationCompleted?.Invoke(this, new WebViewControlNavigationCompletedEventArgs(e.Uri));
        }

        public void Navigate(string source)
        {
            browser.Navigate(new Uri(source));
        }
    }
}

namespace Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT
{
    public enum WebErrorStatus { Unknown }

    public class WebViewControlNavigationStartingEventArgs : EventArgs
    {
        public WebViewControlNavigationStartingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }

    // WPF's WebBrowser reports no failed navigations: each one that completes is a success.
    public class WebViewControlNavigationCompletedEventArgs : EventArgs
    {
        public WebViewControlNavigationCompletedEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
        public bool IsSuccess { get { return true; } }
        /// <summary>
        /// Always Unknown in this stub; the toolkit's WebView gives the error status of a failed
        /// navigation.
        /// </summary>
        public WebErrorStatus WebErrorStatus { get { return WebErrorStatus.Unknown; } }
    }
}
