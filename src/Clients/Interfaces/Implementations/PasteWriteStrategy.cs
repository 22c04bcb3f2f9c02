/*
 * Turns text into SendKeys syntax and types it into whichever window has focus; the target
 * argument is never used.
 */
using System.Windows.Forms;
using Utils;

namespace TalTilWindows.Clients.Interfaces.Implementations {
    class PasteWriteStrategy : WriteStrategy
    {
        public void writeToInputField(object target, string output)
        {
            output = output.Replace("+", "{+}"); //Plus char blocks typing!
            output = output.Replace("%", "{%}");
            // Braces make SendKeys type these characters literally instead of treating them as
            // commands.
            output = output.Replace("(", "{(}");
            output = output.Replace(")", "{)}");

            // A backspace becomes a cursor move left followed by a forward delete, which removes
            // the character before the cursor.
            output = output.Replace("\b", "{LEFT}{DELETE}");
            output = output.Replace("\r", "{ENTER}");

            // Trim runs after the replacements, so a padded "\r" still reduces to exactly
            // "{ENTER}" for the checks below.
            output = output.Trim();

            var space = true;
            // A trailing space is appended after normal text, but not after a lone enter or
            // backspace.
            if (output == "{ENTER}" || output == "{LEFT}{DELETE}")
                space = false;

            if (
                output == "." ||
                output == "," ||
                output == "!" ||
                output == "?" ||
                output == ":" ||
                output == ";"
            )
            {
                // This removes the space sent after the previous word, so "word" then "." types
                // "word " and then ends as "word. ".
                output = "{LEFT}{DELETE}" + output;
            }

            Log.LogMessage("Pasting text to Windows: " + output);
            // SendWait blocks until the keystrokes have been processed.
            System.Windows.Forms.SendKeys.SendWait(output + (space ? " " : ""));
        }
    }
}
