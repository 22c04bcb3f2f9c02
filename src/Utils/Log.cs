/*
 * Writes timestamped lines to Log.txt under the local application data folder and echoes each
 * message to the console. LogMessage creates the folder when needed, trims the file once it passes
 * 10000 lines and appends under a lock. Clear renames the current file with a date stamp, so the
 * next message starts a new file. Both catch their exceptions and report them only on the console.
 */
using System;
using System.IO;
using System.Linq;

namespace Utils
{
    class Log
    {
        static readonly string LogFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\TalTilWindows";
        static readonly string LogFilePath = LogFolderPath + "\\Log\\Log.txt";
        static readonly object LogWriteLock = new object();
        public static void Clear()
        {
            try {
                if (!System.IO.File.Exists(Log.LogFilePath)) {
                    return;
                }
                // The hh and tt specifiers give a 12-hour clock with an AM/PM designator in the
                // archived file name.
                string fileEnding = String.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now);
                string newName = Log.LogFolderPath + "\\Log\\Log-" + fileEnding + ".txt";
                System.IO.File.Move(Log.LogFilePath, newName);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to clean up log files: " + e.Message);
            }
        }

        public static void LogMessage(string logMessage)
        {
            // The lock serializes the trim and the append within this process; Clear does not take
            // it.
            lock (LogWriteLock)
            {
                try
                {
                    if (!Directory.Exists(LogFolderPath + "\\Log"))
                    {
                        Directory.CreateDirectory(LogFolderPath + "\\Log");
                    }

                    //only keep max last 10000 lines
                    if (File.Exists(LogFilePath) && File.ReadLines(LogFilePath).Count() > 10000)
                    {
                        // With 10001 lines, the first line is dropped and the rest is rewritten,
                        // and the append below brings the count back to 10001, so every message
                        // past the limit costs a full read and rewrite.
                        string text;
                        using (StreamReader reader = new StreamReader(LogFilePath))
                        {
                            //remove first line
                            for (int i = 0; i < 1; i++)
                            {
                                reader.ReadLine();
                            }
                            text = reader.ReadToEnd();
                        }

                        using (StreamWriter writer = new StreamWriter(LogFilePath, false))
                        {
                            writer.Write(text);
                        }
                    }
                    Console.WriteLine(logMessage);
                    using (StreamWriter w = File.AppendText(LogFilePath))
                    {
                        // Each line holds the long date, then the long time, then the message.
                        w.WriteLine("{1} {0}: " + logMessage, DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unable to write to log file: " + e.Message);
                }
            }
        }
    }
}
