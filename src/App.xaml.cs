/*
 * Starts the program: launches an updater if one is present, logs the running file version, points
 * the client configuration at the server from settings, then creates and runs the WPF application.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Utils;

namespace TalTilWindows
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {


        [STAThread]
        public static void Main()
        {
            // The relative path resolves against the working directory, and the updater is started
            // without waiting for it.
            if (System.IO.File.Exists("updater.exe"))
            {
                Process p = new Process();
                p.StartInfo.FileName = "updater.exe";
                p.StartInfo.Arguments = "/checknow -minuseractions";
                p.Start();
            }
            String strEXEVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            Log.LogMessage("Application started with version " + strEXEVersion);
            Clients.Configuration.setServer(TalTilWindows.Properties.Settings.Default.server);
            var app = new App();
            app.InitializeComponent();
            app.Run();

        }
    }
}
