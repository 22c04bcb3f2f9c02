/*
 * Holds the pairing code parsed from the totp route's JSON reply.
 */
namespace TalTilWindows.Models
{
    public class TOTPModel
    {
        public string totp { get; set; }
    }
}
