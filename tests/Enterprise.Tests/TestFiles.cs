using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Enterprise.Tests
{
    /// <summary>Test helpers: a fresh folder, a process run to its end.</summary>
    internal static class TestFiles
    {
        public static string BaseDir => AppDomain.CurrentDomain.BaseDirectory;

        public static string RepoFile(string relativePath) =>
            Path.GetFullPath(Path.Combine(BaseDir, "..", "..", "..", "..", "..", relativePath));

        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "enterprise-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A copy of the Concord EE stand-in in a fresh folder; it writes concord-ee.log beside itself.</summary>
        public static string ConcordEEStandIn()
        {
            var script = Path.Combine(NewFolder(), "concord-ee.sh");
            File.Copy(RepoFile("stubs/ConcordEE/concord-ee.sh"), script);
            Run("chmod", "+x \"" + script + "\"", Path.GetDirectoryName(script));
            return script;
        }

        /// <summary>The lines the stand-in logged once it has logged <paramref name="count"/>, or after 5 s.</summary>
        public static string[] StandInLog(string script, int count)
        {
            var log = Path.Combine(Path.GetDirectoryName(script), "concord-ee.log");
            var lines = new string[0];
            for (int i = 0; i < 50 && lines.Length < count; i++)
            {
                Thread.Sleep(100);
                lines = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
            }
            return lines;
        }

        public static string Run(string file, string args, string workDir)
        {
            var psi = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
