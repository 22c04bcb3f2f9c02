/*
 * Runs the signed-in state: a window docked at the bottom-right of the work area that shows the
 * TOTP, plus a tray icon with log out, help and exit. The constructor wires a global UI Automation
 * focus handler, an Animator for sliding in and out, and a StompClient built from the user, the
 * saved pairing token, the focus client and the animator. Power events restart the STOMP
 * connection, at most once per ten seconds. Logging out undoes each subscription, disconnects,
 * clears the saved credentials and returns to LoginWindow.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Drawing;

using Microsoft.Win32;
using System.Windows.Automation;
using System.Windows.Controls;

using System.Timers;
using WinForms = System.Windows.Forms;
using TalTilWindows.Helpers;
using TalTilWindows.Clients;
using TalTilWindows.Models;
using TalTilWindows.Properties;
using Utils;


namespace TalTilWindows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private WinForms.NotifyIcon trayIcon;
        private WinForms.ContextMenu trayMenu;
        Animator animator;
        StompClient stompClient;
        FocusChangeClient focusClient;
        TOTPModel totp;
        User user;
        /// <summary>
        /// Environment.TickCount of the last STOMP restart. It starts at 0 and is shared by suspend
        /// and resume, so one throttle window covers both.
        /// </summary>
        private int rebootTime;
        public MainWindow( User user, TOTPModel totp)
        {
            InitializeComponent();
            setupTrayIcon();
            System.Windows.Rect WorkingArea = SystemParameters.WorkArea;
            // Example: a work area ending at 1920 with a window 300 wide gives Left 1620, placing
            // the window flush against the right edge.
            this.Left = WorkingArea.Right - this.Width;
            this.Top = WorkingArea.Bottom - this.Height;

            this.user = user;
            this.totp = totp;
            // Reads totp.totp directly, so a non-null TOTP is expected; LoginWindow opens this
            // window only after a non-null registration result.
            totpView.Text = totp.totp;

            focusClient = new FocusChangeClient();
            // The handler receives focus changes across the desktop and stays registered until
            // OnLogout removes it.
            Automation.AddAutomationFocusChangedEventHandler(focusClient.OnFocusChangedHandler);

            animator = new Animator(speech, this, collapser);
            stompClient = new StompClient(user, Settings.Default.pairingToken, focusClient, animator);
            // SystemEvents is static, so this subscription outlives the window unless removed;
            // OnLogout removes it.
            Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerChange;
        }

        private void setupTrayIcon()
        {

            this.trayMenu = new WinForms.ContextMenu();
            this.trayMenu.Name = "trayMenu";
            this.trayMenu.MenuItems.Add("Log ud", new EventHandler(this.OnLogout));
            this.trayMenu.MenuItems.Add("Hjælp", new EventHandler(this.OnHelp));
            this.trayMenu.MenuItems.Add("Afslut", new EventHandler(this.OnExit));
            this.trayIcon = new System.Windows.Forms.NotifyIcon();
            this.trayIcon.Text = "TaleMadsen";
            this.trayIcon.Icon = new System.Drawing.Icon(Properties.Resources.LOGO_ikon_gul_play, 40, 40);
            this.trayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(trayIcon_MouseClick);
            this.trayIcon.ContextMenu = this.trayMenu;
            this.trayIcon.Visible = true;
            this.ShowInTaskbar = false;
        }

        private void OnExit(object sender, EventArgs e)
        {
            // Hiding and disposing the icon before shutdown removes it from the notification area.
            this.trayIcon.Visible = false;
            trayIcon.Dispose();
            App.Current.Shutdown();
        }
        private void OnHelp(Object sender, EventArgs e)
        {
            Console.Out.Write("Opening Help Page");
            Process.Start(Configuration.WEBSITE + "#/help/windows");
        }

        /// <summary>
        /// Teardown order: tray icon, power handler, focus handler, STOMP connection. The three
        /// saved settings are then blanked, so LoginWindow.Init finds no pairing token and waits
        /// for a new sign-in.
        /// </summary>
        private void OnLogout(Object sender, EventArgs e)
        {
            this.trayIcon.Visible = false;
            trayIcon.Dispose();
            Microsoft.Win32.SystemEvents.PowerModeChanged -= OnPowerChange;
            Automation.RemoveAutomationFocusChangedEventHandler(focusClient.OnFocusChangedHandler);
            stompClient.Disconnect();
            System.Console.WriteLine("Logging out - clearing saved user credentials.");
            Settings.Default["pairingToken"] = "";
            Settings.Default["user_name"] = "";
            Settings.Default["user_password"] = "";
            Settings.Default.Save();
            showLoginWindow();
        }

        private void showLoginWindow()
        {
            System.Console.WriteLine("Changing to LoginWindow");
            LoginWindow w = new LoginWindow();
            App.Current.MainWindow = w;
            this.Close();
            w.Show();
        }

        private void trayIcon_MouseClick(object sender, WinForms.MouseEventArgs e)
        {
            if (e.Button == WinForms.MouseButtons.Left)
            {
                // Left click toggles the slide: state SHOW slides the window in and any other
                // state collapses it, the same mapping collapser_Click uses.
                if (this.animator.getCurrentCollapseButtonState().Equals(Animator.CollapseButtonStates.SHOW))
                    animator.showWindowFromRight();
                else
                    animator.collapseWindowToTheRight();
            }
            else
            {
                System.Console.WriteLine("Right Click");
            }

        }

        private void OnPowerChange(object s, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    // The uint cast keeps the elapsed time correct when TickCount wraps. Example:
                    // after a restart at 100000, a Suspend at 104000 gives 4000 and is skipped,
                    // and a Resume at 120000 gives 20000 and restarts.
                    if ((uint)(Environment.TickCount - this.rebootTime) > 10 * 1000)
                    {
                        Console.WriteLine("Restarting STOMP due to RESUME");
                        this.rebootTime = Environment.TickCount;
                        this.stompClient.RestartConnection();
                    }
                    break;
                case PowerModes.Suspend:
                    if ((uint)(Environment.TickCount - this.rebootTime) > 10 * 1000)
                    {
                        Console.WriteLine("Restarting STOMP due to SUSPEND");
                        this.rebootTime = Environment.TickCount;
                        this.stompClient.RestartConnection();
                    }
                    break;
            }
        }

        private void useLocalServer()
        {
            Configuration.setServer(Configuration.SERVER.LOCALHOST);
        }

        private void useDeploymentServer()
        {
            Configuration.setServer(Configuration.SERVER.QUATEVIO);
        }
        /// <summary>
        /// Requests a fresh TOTP with the saved pairing token. The view is blanked first and stays
        /// blank if the request returns null.
        /// </summary>
        private async void button_Click(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("Generating new TOTP Token!");
            totpView.Text = "";
            TokenModel token = new TokenModel(Settings.Default.pairingToken);
            totp = await RestClient.RegisterToTP(token);
            if (totp != null)
            {
                totpView.Text = totp.totp;
            }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            Console.Out.Write("Opening Help Page");
            Process.Start(Configuration.WEBSITE + "#/help/windows");
        }
        private void collapser_Click(object sender, RoutedEventArgs e)
        {
            if (animator.getCurrentCollapseButtonState().Equals(Animator.CollapseButtonStates.HIDE))
            {
                animator.collapseWindowToTheRight();
            }
            else
            {
                animator.showWindowFromRight();
            }
        }

        private void quitButton_Click(object sender, RoutedEventArgs e)
        {
            OnExit(sender, e);
        }
    }
}
