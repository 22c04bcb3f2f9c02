/*
 * Handles sign-in before the main window appears. On construction it tries the saved pairing
 * token. Otherwise the user signs in with name and password, UniLogin or WAYF; each path gets a
 * token, saves it with the user name to settings and registers it for a TOTP. A non-null TOTP
 * hands user and TOTP to MainWindow and closes this window, while a failure only shows a Danish
 * status message. The saved password is encrypted for the current Windows user and restored into
 * the password box on the next start.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Input;
using TalTilWindows.Clients;
using TalTilWindows.Models;
using TalTilWindows.Properties;
using Utils;

namespace TalTilWindows
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// user, token and totp hold the latest login attempt; ShowMainWindow reads user and totp.
        /// </summary>
        private User user;
        private TokenModel token;
        private TOTPModel totp;
        private UniLoginWindow uniLoginWindow;
        private WayfLoginWindow wayfLoginWindow;
        /// <summary>
        /// When false, the UniLogin button opens the browser-based UniLoginWindow instead of
        /// sending the typed credentials.
        /// </summary>
        private bool classicUniLogin = false;

        public LoginWindow()
        {
            InitializeComponent();
            Init();
        }


        /// <summary>
        /// Runs from the constructor as async void, so the window is usable while the TOTP request
        /// is pending; with no saved pairing token it does nothing and waits for a button.
        /// </summary>
        private async void Init() 
        {
            string saved_pairingToken = Settings.Default.pairingToken;
            string saved_username = Settings.Default.user_name;
            string saved_password = UnprotectPassword(Settings.Default.user_password);
            // Only the pairing token decides auto-login; name and password are just refilled into
            // the inputs.
            if (saved_pairingToken != null && saved_pairingToken != "")
            {
                Log.LogMessage("Saved User Loaded");

                SetStatus("Husket login.");
                token = new TokenModel(saved_pairingToken);
                user = new User { username = saved_username, password = saved_password };
                Console.Out.WriteLine("Token loaded.");
                userInput.Text = user.username;
                passInput.Password = user.password;


                SetStatus("Logger ind...");
                totp = await RestClient.RegisterToTP(token);
                if (totp != null)
                {
                    ShowMainWindow();
                }
                else
                {
                    SetStatus("Kunne ikke logge ind. Prøv igen.");
                }

            }
        }

        /// <summary>
        /// Password login: the token request comes first, credentials are saved only once a token
        /// exists, and the TOTP is then requested with that token.
        /// </summary>
        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            user = new User();
            user.username = userInput.Text;
            user.password = passInput.Password;
            token = await RestClient.generateToken(user);
            if (token != null)
            {
                SetStatus("Logger ind...");
                Settings.Default["pairingToken"] = token.uuid;
                Settings.Default["user_name"] = user.username;
                // Stored through ProtectPassword, so the settings hold Base64 DPAPI output rather
                // than the typed text; an empty password is saved as is.
                Settings.Default["user_password"] = ProtectPassword(user.password);
                Settings.Default.Save();
                totp = await RestClient.RegisterToTP(token);
            }
            // Both checks are needed because totp may still hold a result from an earlier attempt
            // when no token came back.
            if (token != null && totp != null)
            {
                SetStatus("Success!");
                ShowMainWindow();
            }
            else
            {
                SetStatus("Kunne ikke logge ind. Prøv igen.");
            }
        }
        private async void UniLoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Classic mode sends the typed name and password to UniLoginClient and saves an empty
            // password; the pairing token alone is enough for Init to log in again.
            if (classicUniLogin)
            {
                String username = userInput.Text;
                String password = passInput.Password;
                try
                {
                    token = await UniLoginClient.GenerateToken(username, password);
                    if (token != null)
                    {
                        Settings.Default["pairingToken"] = token.uuid;
                        Settings.Default["user_name"] = username;
                        Settings.Default["user_password"] = "";
                        Settings.Default.Save();
                        totp = await RestClient.RegisterToTP(token);
                    }
                    if (token != null && totp != null)
                    {
                        SetStatus("Success!");
                        ShowMainWindow();
                    }
                    else
                    {
                        SetStatus("Kunne ikke logge ind. Prøv igen.");
                    }
                }
                catch (Exception ex)
                {
                    SetStatus("Kunne ikke logge ind. Prøv igen.");
                    Log.LogMessage("Could not login " + ex.ToString());
                }

            } else
            {
                ShowUniLoginWindow();
            }
        }

        /// <summary>
        /// Sets the new window as App.Current.MainWindow before closing this one, so the
        /// application still has a main window when the login window goes away.
        /// </summary>
        private void ShowMainWindow()
        {
            Console.Out.Write("TOTP: " + totp);
            MainWindow w = new MainWindow(user, totp);
            App.Current.MainWindow = w;
            this.Close();
            w.Show();
        }
        /// <summary>
        /// Opens the UniLogin browser dialog modally, owned by this window; the login continues in
        /// UniLoginWindow_LoginComplete when the dialog raises LoginComplete.
        /// </summary>
        private void ShowUniLoginWindow()
        {
            uniLoginWindow = new UniLoginWindow();
            App.Current.MainWindow = uniLoginWindow;
            uniLoginWindow.Owner = this;
            uniLoginWindow.LoginComplete += UniLoginWindow_LoginComplete;
            uniLoginWindow.ShowDialog();
        }

        /// <summary>
        /// Called by UniLoginWindow after the server confirms the login. The local token hides the
        /// field, so the field keeps its earlier value, and user is not set here, so MainWindow
        /// receives whatever the field holds. Exceptions from the token or TOTP requests end in the
        /// failure status and a log entry.
        /// </summary>
        private async void UniLoginWindow_LoginComplete(string username)
        {
            try
            {
                uniLoginWindow.Close();
                TokenModel token = await UniLoginClient.GenerateToken(username);
                if (token != null)
                {
                    Settings.Default["pairingToken"] = token.uuid;
                    Settings.Default["user_name"] = username;
                    Settings.Default["user_password"] = "";
                    Settings.Default.Save();
                    totp = await RestClient.RegisterToTP(token);
                }
                if (token != null && totp != null)
                {
                    SetStatus("Success!");
                    ShowMainWindow();
                }
                else
                {
                    SetStatus("Kunne ikke logge ind. Prøv igen.");
                }
            }
            catch (Exception ex)
            {
                SetStatus("Kunne ikke logge ind. Prøv igen.");
                Log.LogMessage("Could not login " + ex.ToString());
            }
        }
        /// <summary>
        /// Same sequence as the UniLogin handler, but the token comes from WayfLoginClient for the
        /// user name that WayfLoginWindow reported.
        /// </summary>
        private async void WayfLoginWindow_LoginComplete(string username)
        {
            try
            {
                wayfLoginWindow.Close();
                TokenModel token = await WayfLoginClient.GenerateToken(username);
                if (token != null)
                {
                    Settings.Default["pairingToken"] = token.uuid;
                    Settings.Default["user_name"] = username;
                    Settings.Default["user_password"] = "";
                    Settings.Default.Save();
                    totp = await RestClient.RegisterToTP(token);
                }
                if (token != null && totp != null)
                {
                    SetStatus("Success!");
                    ShowMainWindow();
                }
                else
                {
                    SetStatus("Kunne ikke logge ind. Prøv igen.");
                }
            }
            catch (Exception ex)
            {
                SetStatus("Kunne ikke logge ind. Prøv igen.");
                Log.LogMessage("Could not login " + ex.ToString());
            }
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            Log.LogMessage("Opening Signup Page");
            Process.Start(Configuration.WEBSITE + "#/login");
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            Log.LogMessage("Opening Help Page");
            Process.Start(Configuration.WEBSITE + "#/help/windows");
        }

        /// <summary>
        /// DragMove needs the left button held, which this event guarantees, so the window can be
        /// moved by dragging anywhere on it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            Log.LogMessage("Quitting");
            SetStatus("Afslutter...");
            App.Current.Shutdown();
        }

        private void SetStatus(String status)
        {
            errorLabel.Content = status;
        }

        /// <summary>
        /// Encrypts with DPAPI bound to the current Windows user and returns Base64; null or empty
        /// input comes back unchanged, so an empty setting stays empty.
        /// </summary>
        private static string ProtectPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return password;
            }
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses ProtectPassword. A value that is not Base64, or that this user cannot decrypt,
        /// is returned unchanged instead of throwing, so an unprotected stored value still reaches
        /// the password box.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            if (string.IsNullOrEmpty(stored))
            {
                return stored;
            }
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }

        private void Logo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.LogMessage("Visiting the website.");
            Process.Start(Configuration.WEBSITE);
        }
        /// <summary>
        /// Same modal dialog pattern as ShowUniLoginWindow; completion arrives in
        /// WayfLoginWindow_LoginComplete.
        /// </summary>
        private void WayfLoginButton_Click(object sender, RoutedEventArgs e)
        {
            wayfLoginWindow = new WayfLoginWindow();
            App.Current.MainWindow = wayfLoginWindow;
            wayfLoginWindow.Owner = this;
            wayfLoginWindow.LoginComplete += WayfLoginWindow_LoginComplete;
            wayfLoginWindow.ShowDialog();
        }
    }
}
