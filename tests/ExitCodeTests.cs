/*
 * Checks how the launcher reacts to a failed start, to the in-use exit code and to a workspace
 * lock. The checks go through the captions of the message boxes that Harness.Main closes and the
 * calls the boot loader recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Core.Launcher.Tests
{
    public class ExitCodeTests
    {
        private const String IN_USE = "Already running in that workspace!";

        [Fact]
        public void AFailedStartShowsTheProblemMessageAndWritesThePlatformLog()
        {
            String bootFolder = Path.Combine(Harness.Folder, "Broken Boot");
            String configFile = Path.Combine(Harness.Folder, "Broken.cfg");
            Directory.CreateDirectory(bootFolder);
            // A copy of an unrelated assembly named Core.Boot.dll has no Core.Boot.BootLoader
            // type, so the launch fails before any boot loader call.
            File.Copy(Path.Combine(Harness.Root, "libs", "IKVM.Runtime.dll"), Path.Combine(bootFolder, "Core.Boot.dll"));
            Harness.WriteFile(configFile, "Bootstrap.Core.Boot=" + new Uri(bootFolder + Path.DirectorySeparatorChar).AbsoluteUri, "eof=eof");

            Assert.Equal(new List<String> { "Problems occured while starting the platform" }, Harness.Main(parameters => parameters.ConfigurationLocation = configFile));

            Assert.Empty(Core.Boot.BootLoader.Calls);
            String log = File.ReadAllText(Path.Combine(Harness.Workspace, "MetaData", "Log"));
            // The entry must follow the session, entry, message and stack layout, with severity 4,
            // a timestamp and a stack that names the boot loader.
            Assert.Matches(new Regex(@"!SESSION -+\r?\n!ENTRY Core\.Launcher 4 0 \S+ \d\d, \d{4} \d\d:\d\d:\d\d\.\d{3}\r?\n!MESSAGE Exception launching the Platform\r?\n!STACK\r?\n.*Core\.Boot\.BootLoader"), log);
        }

        [Fact]
        public void TheInUseCodeShowsTheInUseMessageAndEnds()
        {
            // Exit code 15 means the workspace is in use: the message shows and no restart
            // follows.
            Core.Boot.BootLoader.QueueExitCode(15);

            Assert.Equal(new List<String> { IN_USE }, Harness.Main(parameters => { }));
            Assert.Single(Core.Boot.BootLoader.Calls);
        }

        [Fact]
        public void AHeldLockStopsTheStartAndAStaleOneIsCleared()
        {
            String lockFile = Path.Combine(Harness.Workspace, "MetaData", "Lock");
            Harness.WriteFile(lockFile, "");
            // chattr +i makes the lock file immutable, so it cannot be removed and the lock counts
            // as held.
            Process.Start("chattr", "+i \"" + lockFile + "\"").WaitForExit();
            try
            {
                Assert.Equal(new List<String> { IN_USE }, Harness.Main(parameters => { }));
                Assert.Empty(Core.Boot.BootLoader.Calls);
            }
            finally
            {
                Process.Start("chattr", "-i \"" + lockFile + "\"").WaitForExit();
            }

            // Once the file is writable again it is a stale leftover: the start goes ahead and the
            // file is gone afterwards.
            Assert.Empty(Harness.Main(parameters => { }));
            Assert.Single(Core.Boot.BootLoader.Calls);
            Assert.False(File.Exists(lockFile));
        }
    }
}
