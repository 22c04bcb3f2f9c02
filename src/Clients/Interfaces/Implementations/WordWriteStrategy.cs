/*
 * Types text into Word through its automation object: the target is cast to the Word application,
 * insert mode is forced, and the text plus a paragraph break goes in at the current selection,
 * with a selected range collapsed first so Word keeps it.
 */
using System;
using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Word.Application;

namespace TalTilWindows.Clients.Interfaces.Implementations
{
    /**
     * Specific write strategy for Word.
     */
    class WordWriteStrategy : WriteStrategy
    {
        private object oMissing = System.Reflection.Missing.Value;
        public void writeToInputField(object target, string output)
        {
            // The target must be a Word Application; any other object makes this null.
            Application wordApplication = target as Application;
            if (wordApplication.Options.Overtype)
            {
                wordApplication.Options.Overtype = false; //Ensure Insert mode
            }

            Document doc= wordApplication.ActiveDocument;
            Selection s = wordApplication.Selection;
            
            if (s.Type == WdSelectionType.wdSelectionIP)
            {
                s.TypeText(output); 
                s.TypeParagraph();
            }

            else if (s.Type == WdSelectionType.wdSelectionNormal)
            {
                // Collapsing to the start makes the text land before the selected range instead of
                // replacing it.
                if (wordApplication.Options.ReplaceSelection)
                {
                    object direction = WdCollapseDirection.wdCollapseStart;
                    s.Collapse(ref direction);
                }
                s.TypeText(output); 
                s.TypeParagraph();
            }

            else
            {
                // Other selection types are only logged, and nothing is written.
                Console.WriteLine("Failed to write to Word");
            }
        }
    }
}
