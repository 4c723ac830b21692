/*
 * Checks one ordinary start through Main and the console log it leaves behind.
 */
using System;
using System.IO;
using Xunit;

namespace Core.Launcher.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainRunsThePlatformOnceWithTheDialogsSettingsAndLogsTheConsole()
        {
            Assert.Empty(Harness.Main(parameters => { }));

            String[] arguments = Assert.Single(Core.Boot.BootLoader.Calls).Arguments;
            // The arguments open with -data and the workspace and close with -install and the root
            // URI.
            Assert.Equal(new String[] { "-data", Harness.Workspace }, new ArraySegment<String>(arguments, 0, 2));
            Assert.Equal(new String[] { "-install", Harness.RootUri }, new ArraySegment<String>(arguments, arguments.Length - 2, 2));
            // Console output is also written to logConsoleOut files under Logs in the current
            // folder.
            String[] outFiles = Directory.GetFiles(Path.Combine(Harness.Folder, "Logs"), "logConsoleOut *.txt");
            Assert.Contains(outFiles, file => File.ReadAllText(file).Contains("Core.Boot stand-in: application"));
        }
    }
}
