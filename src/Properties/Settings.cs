/*
 * Reads settings through ApplicationSettingsBase: the pairing token, user name and password for
 * each user, and one server choice for the whole application. Values that were never stored fall
 * back to empty strings or QUATEVIO.
 */
using System.Configuration;

namespace TalTilWindows.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so several threads can read it.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string pairingToken
        {
            get { return (string)this["pairingToken"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string user_name
        {
            get { return (string)this["user_name"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string user_password
        {
            get { return (string)this["user_password"]; }
        }

        // The server the program talks to; LOCALHOST points it at this machine.
        [ApplicationScopedSetting]
        [DefaultSettingValue("QUATEVIO")]
        public Clients.Configuration.SERVER server
        {
            get { return (Clients.Configuration.SERVER)this["server"]; }
        }
    }
}
