/*
 * Checks which boot plug-in folder and splash the launcher picks, identifying each choice by the
 * width of the splash it shows and deleting the folders it made afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace Core.Launcher.Tests
{
    public class BootPluginTests
    {
        private static readonly String Plugins = Path.Combine(Harness.Root, "Plugins");

        [Fact]
        public void TheSearchTakesTheHighestVersionedBootPlugIn()
        {
            // The widths mark each folder. The expected 270 over 260 means version parts compare
            // as numbers (10 after 9), and the unversioned folder ranks below both.
            Harness.MakeBootPlugIn(Path.Combine(Plugins, "Core.Boot"), 250);
            Harness.MakeBootPlugIn(Path.Combine(Plugins, "Core.Boot_1.9.0"), 260);
            Harness.MakeBootPlugIn(Path.Combine(Plugins, "Core.Boot_1.10.0"), 270);
            try
            {
                Assert.Equal(270, Harness.SplashWidth(parameters => { }));
            }
            finally
            {
                foreach ( String name in new String[] { "Core.Boot", "Core.Boot_1.9.0", "Core.Boot_1.10.0" })
                {
                    Directory.Delete(Path.Combine(Plugins, name), true);
                }
            }
        }

        [Fact]
        public void InDevelopmentModeTheDevelopmentClassPathThatExistsComesFirst()
        {
            String devFolder = Path.Combine(Plugins, "Development");
            Harness.MakeSplash(devFolder, 290);
            File.Copy(Path.Combine(Harness.Root, "libs", "IKVM.Runtime.dll"), Path.Combine(devFolder, "Classes.dll"));
            try
            {
                Assert.Equal(290, Harness.SplashWidth(parameters =>
                {
                    parameters.InDevelopmentMode = true;
                    // Missing.dll does not exist, so the second entry is the first that does, and
                    // its folder holds the 290-wide splash.
                    parameters.DevClassPath = new String[] { "Missing.dll", "../Development/Classes.dll" };
                }));
                // Without development mode the dev class path is ignored, and the default 240-wide
                // splash comes back.
                Assert.Equal(240, Harness.SplashWidth(parameters => parameters.DevClassPath = new String[] { "../Development/Classes.dll" }));
            }
            finally
            {
                Directory.Delete(devFolder, true);
            }
        }
    }
}
