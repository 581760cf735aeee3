using System;
using System.Diagnostics;
using System.IO;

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
