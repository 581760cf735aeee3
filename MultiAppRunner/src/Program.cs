using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MultiAppRunner {
    static class Program {
        [STAThread]
        static void Main(params string[] args) {
            Trace.WriteLine(args == null ? null : (int?)args.Length);
            var exts = new[] { ".exe", ".bat", ".cmd" };
            for (var i = 0; i < args.Length; i++) {
                Trace.WriteLine(args[i]);
                var path = args[i];
                if (string.IsNullOrEmpty(path) || !File.Exists(path) || !exts.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase)) {
                    continue;
                }
                try {
                    if (args.Length > i + 1 && (args[i + 1].StartsWith("-") || args[i + 1].StartsWith(@"UWH5Y"))) {
                        using (var process = Process.Start(path, args[i + 1])) { process.WaitForExit(1500); } /*waits at most 1500msec*/
                        i++;
                    } else {
                        using (var process = Process.Start(path)) { process.WaitForExit(1500); } /*waits at most 1500msec*/
                    }
                } catch (Exception ex) {
                    Trace.WriteLine(ex);
                }// catch
            }// for
        }// Main
    }// class
}// namespace
