/*
 * Read-only token that Json.NET fills through the constructor from the reply.
 */
namespace TalTilWindows.Models
{
    public class TokenModel
    {
        public TokenModel(string uuid)
        {
            this.uuid = uuid;
        }

        public string uuid { get; }
    }
}
