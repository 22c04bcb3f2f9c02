/*
 * User name and password, sent as the JSON body of token requests.
 */
namespace TalTilWindows.Models
{
    public class User
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}
