/*
 * Appends each message as a line to LogFilePath, which must be set first. WriteLine also echoes
 * the message to the console.
 */
using System;
using System.IO;


namespace MelreLia
{
    class Logger
    {
        public string sep = "===========================";
        public string LogFilePath { get; set; }

        public void LogLine(string msg)
        {
            File.AppendAllText(LogFilePath, msg + Environment.NewLine);
        }

        public void WriteLine(string msg)
        {
            Console.WriteLine(msg);
            File.AppendAllText(LogFilePath, msg + Environment.NewLine);
        }
    }

}
