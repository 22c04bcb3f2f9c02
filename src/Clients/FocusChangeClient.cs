using System.Diagnostics;
using System.Windows.Automation;
using TalTilWindows.Clients.Interfaces;
using TalTilWindows.Clients.Interfaces.Implementations;

namespace TalTilWindows.Clients
{
    // Keeps the input field that has focus in another program, and writes dictated text into it.
    // The write path names no UI Automation type: before any focus event it types with SendKeys.
    class FocusChangeClient
    {
        /// <summary>
        /// Focus moving to this program's own windows is ignored, so the target stays the field in
        /// the other program.
        /// </summary>
        private readonly int ownProcessId = Process.GetCurrentProcess().Id;
        private WriteStrategy strategy = new PasteWriteStrategy();
        /// <summary>
        /// Null until a focused element offers ValuePattern.
        /// </summary>
        private object target;

        public void OnFocusChangedHandler(object src, AutomationFocusChangedEventArgs e)
        {
            var element = src as AutomationElement;
            try
            {
                if (element == null || element.Current.ProcessId == ownProcessId)
                {
                    return;
                }
                object pattern;
                if (element.TryGetCurrentPattern(ValuePattern.Pattern, out pattern))
                {
                    target = element;
                    strategy = new DefaultWriteStrategy();
                }
                else
                {
                    // The target is left as it was; only the way of writing changes.
                    strategy = new PasteWriteStrategy();
                }
            }
            catch (ElementNotAvailableException)
            {
                // The element went away before it could be read; the last target stays.
            }
        }

        public void writeText(string text)
        {
            strategy.writeToInputField(target, text);
        }
    }
}
