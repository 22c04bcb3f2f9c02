/*
 * Checks that a logged message becomes the last line of Log.txt under the local application data
 * folder; a new Guid keeps each message unique.
 */
using System;
using System.IO;
using System.Linq;
using Utils;
using Xunit;

namespace TalTilWindows.Tests
{
    public class LogTests
    {
        [Fact]
        public void LogMessageIsAppendedToTheLogFile()
        {
            string logFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\TalTilWindows\\Log\\Log.txt";
            string message = "Test message " + Guid.NewGuid();

            Log.LogMessage(message);

            Assert.EndsWith(message, File.ReadLines(logFile).Last());
        }
    }
}
