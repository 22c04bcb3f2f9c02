/*
 * Writes text into a UI Automation element by appending it to the element's current value through
 * its ValuePattern.
 */
using System;
using System.Windows.Automation;

namespace TalTilWindows.Clients.Interfaces.Implementations
{
    class DefaultWriteStrategy : WriteStrategy
    {
        public void writeToInputField(object target, string output)
        {
            var targetInputfield = target as AutomationElement;


            try
            {
                // Fails with InvalidOperationException when the element has no ValuePattern, which
                // is caught below.
                var vPattern = (ValuePattern)targetInputfield.GetCurrentPattern(ValuePattern.Pattern);
                string vText = vPattern.Current.Value;
                // Read then set is not atomic, so text changed between the two calls is
                // overwritten; "ab" plus "c" gives "abc".
                vPattern.SetValue(vText+output);
            }
            catch (System.InvalidOperationException ex)
            {
                Console.Write(ex.Message);
            }
            catch (ElementNotAvailableException enax)
            {
                Console.Write(enax.Message);
            }
        }
    }
}
