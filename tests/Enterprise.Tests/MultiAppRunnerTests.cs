using System.IO;
using Xunit;

namespace Enterprise.Tests
{
    public class MultiAppRunnerTests
    {
        [Fact]
        public void RunsEachProgramWithItsDashArgumentAndPassesOverOthers()
        {
            var dir = TestFiles.NewFolder();
            foreach (var name in new[] { "first.cmd", "second.bat", "third.exe" })
            {
                File.WriteAllText(Path.Combine(dir, name), "#!/bin/sh\necho \"" + name + ":$*\" >> log.txt\n");
                TestFiles.Run("chmod", "+x " + name, dir);
            }
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "#!/bin/sh\necho notes >> log.txt\n");

            var exe = Path.Combine(TestFiles.BaseDir, "MultiAppRunner.exe");
            TestFiles.Run("mono", $"\"{exe}\" first.cmd -x missing.exe notes.txt second.bat third.exe UWH5Yabc", dir);

            Assert.Equal(new[] { "first.cmd:-x", "second.bat:", "third.exe:UWH5Yabc" },
                File.ReadAllLines(Path.Combine(dir, "log.txt")));
        }
    }
}
