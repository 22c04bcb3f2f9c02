/*
 * Contract for writing text to a target; each implementation decides how it uses the target.
 */
namespace TalTilWindows.Clients.Interfaces
{
    interface WriteStrategy
    {
        void writeToInputField(object target, string output);
    }
}
