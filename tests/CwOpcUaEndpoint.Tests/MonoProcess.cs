/*
 * Starts a built program under the mono runtime from the test output folder, with standard output
 * redirected; the endpoint tests start their processes through it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CwOpcUaEndpoint.Tests
{
    /// <summary>
    /// Starts the built programs under Mono, as the README does.
    /// </summary>
    public static class MonoProcess
    {
        public static readonly string BinDir = Path.GetDirectoryName(new Uri(typeof(MonoProcess).Assembly.CodeBase).LocalPath);

        public static Process Start(string exe, string arguments)
        {
            // The program path is quoted so a folder with spaces stays one argument; the arguments
            // follow unquoted.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = BinDir
            };
            return Process.Start(info);
        }
    }
}
