// Stand-in for the OPC UA client stack: formatting and the trace log (System.Diagnostics.Trace output routed to a file).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Opc.Ua
{
    public static class Utils
    {
        /// <summary>
        /// The library also has FileOnly (1) and StdOutAndFile (3), which this stub lacks.
        /// </summary>
        public enum TraceOutput
        {
            Off = 0,
            DebugAndFile = 2
        }

        private static readonly object s_lock = new object();
        private static TraceOutput s_output = TraceOutput.Off;
        private static TextWriterTraceListener s_listener;

        public static string Format(string text, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, text, args);
        }

        public static void SetTraceOutput(TraceOutput output)
        {
            lock (s_lock)
            {
                s_output = output;
                if (s_listener != null)
                {
                    System.Diagnostics.Trace.Listeners.Remove(s_listener);
                    if (output != TraceOutput.Off)
                    {
                        System.Diagnostics.Trace.Listeners.Add(s_listener);
                    }
                }
            }
        }

        public static void SetTraceLog(string filePath, bool deleteExisting)
        {
            lock (s_lock)
            {
                if (s_listener != null)
                {
                    System.Diagnostics.Trace.Listeners.Remove(s_listener);
                    s_listener.Close();
                    s_listener = null;
                }
                if (deleteExisting && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                s_listener = new TextWriterTraceListener(new StreamWriter(filePath, true), "OpcUaTraceLog");
                System.Diagnostics.Trace.AutoFlush = true;
                if (s_output != TraceOutput.Off)
                {
                    System.Diagnostics.Trace.Listeners.Add(s_listener);
                }
            }
        }

        internal static void Trace(string message)
        {
            if (s_output != TraceOutput.Off)
            {
                System.Diagnostics.Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " [Opc.Ua] " + message);
            }
        }
    }
}
