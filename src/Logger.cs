/*
 * Appends one timestamped line per call to c:\logs\osoc_plugin.log, tagged with the calling
 * method's name. It writes only when the c:\logs folder already exists, and it swallows every
 * exception, so logging never disturbs the caller.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace OC_OSOutlookAdd_In
{
    public static class Logger
    {
        public static void Log(string message)
        {
            log(message);
        }

        private static void log(string message)
        {
            try
            {
                if (!Directory.Exists("c:\\logs")) return;

                string methodName = "";
                try
                {
                    //get the current method name
                    StackTrace stackTrace = new StackTrace();
                    // Frame 0 is log and frame 1 is Log, so frame 2 is the method that called Log.
                    methodName = stackTrace.GetFrame(2).GetMethod().Name;
                }
                catch (Exception ex)
                {
                    Log("Exception: " + ex.Message);
                }

                StreamWriter SW;
                string logPath = "c:\\logs\\osoc_plugin.log";
                if (!File.Exists(logPath)) SW = File.CreateText(logPath);
                else SW = File.AppendText(logPath);
                DateTime dateTime = DateTime.Now;
                // PadRight(25) lines messages up in one column; a longer method name is kept whole
                // and pushes the message to the right.
                SW.WriteLine(dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString() + "|" + methodName.PadRight(25) + message);
                SW.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
