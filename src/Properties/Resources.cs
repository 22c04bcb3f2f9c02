/*
 * Loads the program's icon from an embedded resource and builds a new Icon on each read.
 */
using System.Drawing;

namespace TalTilWindows.Properties
{
    internal class Resources
    {
        internal static Icon LOGO_ikon_gul_play
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("TalTilWindows.Properties.LOGO_ikon_gul_play.ico")); }
        }
    }
}
