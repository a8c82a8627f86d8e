/*
 * Starts the node script on a values file and collects its standard output line by line under a
 * lock. The constructor throws unless some line containing "listening" appears, and Dispose kills
 * the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DNP_211_Reader.Tests
{
    // Runs the gateway's stand-in (stubs/dnp211/dnp211.js) on a values file and keeps what it prints.
    sealed class StandIn : IDisposable
    {
        readonly Process process = new Process();
        readonly List<string> output = new List<string>();

        public StandIn(string valuesFile)
        {
            string root = Ui.Dir;
            // Climbs from the test output directory until it finds a folder that holds stubs;
            // TrimEnd lets GetDirectoryName drop a whole level.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            process.StartInfo = new ProcessStartInfo("node", "\"" + Path.Combine(root, "stubs", "dnp211", "dnp211.js") + "\" \"" + valuesFile + "\"");
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            // Waits at most ten seconds, in 100 ms steps, for the first line.
            for (int i = 0; i < 100 && Lines().Count == 0; i++)
                Thread.Sleep(100);
            if (!Lines().Exists(l => l.Contains("listening")))
                throw new InvalidOperationException("the stand-in did not start");
        }

        public List<string> Lines()
        {
            // Returns a copy, so callers can enumerate it while new lines keep arriving.
            lock (output)
                return new List<string>(output);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
