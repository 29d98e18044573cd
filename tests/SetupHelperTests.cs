using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    // SetupHelper stops every process named WatchFolder, so these tests share one class and run one
    // after another, each on copies of the stand-in WatchFolder in a temporary folder (pDIR, also the
    // working directory, where the startup shortcut lands under Mono).
    public class SetupHelperTests : IDisposable
    {
        /// <summary>
        /// The trailing "/" lets paths be built by plain concatenation; the last test trims it off
        /// on purpose.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";

        public SetupHelperTests()
        {
            // Four parent steps up from the output folder lead to the folder holding stubs.
            string standIn = Path.Combine(Runner.Here, "../../../../stubs/WatchFolder/");
            Directory.CreateDirectory(_dir);
            File.Copy(standIn + "bin/WatchFolder.exe", _dir + "WatchFolder.exe");
            File.Copy(standIn + "watchFolder.exe.config", _dir + "watchFolder.exe.config");
        }

        public void Dispose()
        {
            // Copies that setup started are killed here, so the next test begins with none
            // running.
            foreach (Process process in RunningWatchFolders())
            {
                process.Kill();
            }
            Directory.Delete(_dir, true);
        }

        // Stopped copies that the system has not reaped yet keep their name, as zombies (state Z).
        static Process[] RunningWatchFolders()
        {
            return Process.GetProcessesByName("WatchFolder").Where(process =>
            {
                try
                {
                    // The stat line holds the command name in parentheses, then the state letter.
                    // A process that exits before the read makes the read throw, so it counts as
                    // not running.
                    return !File.ReadAllText("/proc/" + process.Id + "/stat").Contains(") Z ");
                }
                catch (IOException)
                {
                    return false;
                }
            }).ToArray();
        }

        string Setup(params string[] args)
        {
            // The assembly goes last because InstallUtil loads args.Last() and reads /NAME=value
            // only from the arguments before it.
            return Runner.Mono(_dir, "InstallUtil.exe", args.Concat(new[] { Path.Combine(Runner.Here, "WatchFolderSetupPrompts.dll") }).ToArray());
        }

        string Install(string dir, string enableDelete, string runAtStartup)
        {
            // InstallUtil keeps the text between "/" and "=", so "/pDIR=/tmp/x/" sets
            // Parameters["pDIR"] to "/tmp/x/".
            return Setup("/pDIR=" + dir, "/pENABLEDELETE=" + enableDelete, "/pRUNATSTARTUP=" + runAtStartup);
        }

        string EnableDeleteValue()
        {
            // Single throws unless the config has exactly one add element.
            return XDocument.Load(_dir + "watchFolder.exe.config").Descendants("add").Single().Attribute("value").Value;
        }

        [Fact]
        public void InstallReplacesRunningCopyAndUninstallCleansUp()
        {
            using (Process running = Process.Start(_dir + "WatchFolder.exe"))
            {
                Install(_dir, "0", "1");

                // Install must stop the copy started before it, within five seconds.
                Assert.True(running.WaitForExit(5000));
                Assert.Equal("false", EnableDeleteValue());
                Assert.Equal(_dir + "WatchFolder.exe", File.ReadAllLines(_dir + "WatchFolder.lnk")[0]);
                // MONO_EVENTLOG_TYPE, set by Runner, puts event log entries as files under the
                // folder's log directory.
                Assert.Contains(Directory.GetFiles(_dir + "log/Application").Select(File.ReadAllText), entry => entry.Contains("DIR value") && entry.Contains(_dir));
                Assert.Contains(RunningWatchFolders(), process => process.Id != running.Id);
            }

            Setup("/u");

            Assert.Empty(RunningWatchFolders());
            Assert.False(File.Exists(_dir + "WatchFolder.lnk"));
        }

        [Theory]
        [InlineData("", "false")]
        [InlineData("yes", "true")]
        public void EnableDeleteIsFalseOnlyForEmptyOrZero(string enableDelete, string expected)
        {
            // Replacing "true" with "unset" means an expected "true" can only come from the
            // install.
            File.WriteAllText(_dir + "watchFolder.exe.config", File.ReadAllText(_dir + "watchFolder.exe.config").Replace("true", "unset"));

            Install(_dir, enableDelete, "0");

            Assert.Equal(expected, EnableDeleteValue());
        }

        [Fact]
        public void ConfigWithoutEnableDeleteIsLeftUnchanged()
        {
            string config = "<configuration><appSettings><add key=\"Other\" value=\"1\" /></appSettings></configuration>";
            File.WriteAllText(_dir + "watchFolder.exe.config", config);

            Install(_dir, "0", "0");

            // The whole file text is compared, so even reformatting it would fail.
            Assert.Equal(config, File.ReadAllText(_dir + "watchFolder.exe.config"));
        }

        [Fact]
        public void DirWithoutTrailingSeparatorLogsErrorAndStartsNothing()
        {
            string output = Install(_dir.TrimEnd('/'), "1", "0");

            // InstallUtil logs to the console, so the error shows up in the returned output.
            Assert.Contains("ERROR: ", output);
            Assert.Empty(RunningWatchFolders());
        }
    }
}
