/*
 * Checks how the launcher finds a configuration file, reads it and passes it on. Each file written
 * here either holds the Marked lines or only an eof=eof line. Whether the boot loader's last
 * arguments hold -firstuse therefore tells which file was read. Every file is deleted in a finally
 * block, so later tests in the shared folder start clean.
 */
using System;
using System.IO;
using Xunit;

namespace Core.Launcher.Tests
{
    public class ConfigurationTests
    {
        private static readonly String ConfigFolder = Path.Combine(Harness.Folder, "Config Folder");
        private static readonly String ConfigFile = Path.Combine(ConfigFolder, "Platform.cfg");

        /** A configuration that names a boot folder without Core.Boot.dll: read, it adds -firstuse. */
        private static readonly String[] Marked = { "Bootstrap.Core.Boot=platform://base/Missing/", "eof=eof" };

        /// <summary>
        /// Runs one launch, requires the boot loader to have returned 0, and reports whether
        /// -firstuse was passed, which means a Marked file was the one read.
        /// </summary>
        private static bool Read(Action<global::Launcher.StartupParams> settings)
        {
            Assert.Equal(0, Harness.Run(settings));
            return Array.IndexOf(Harness.Arguments, "-firstuse") != -1;
        }

        [Fact]
        public void EverySettingReachesTheBootLoaderFollowedByTheConfigurationArguments()
        {
            Harness.WriteFile(ConfigFile, Marked);
            try
            {
                Harness.Run(parameters =>
                {
                    parameters.Application = "Core.Application";
                    parameters.Profile = "Default";
                    parameters.ConsoleLog = true;
                    parameters.InDevelopmentMode = true;
                    parameters.DevClassPath = new String[] { "bin", "lib" };
                    parameters.Debug = true;
                    parameters.DebugOptions = ".options";
                    parameters.KeyRing = "ring";
                    parameters.Password = "secret";
                    parameters.Locale = "de_CH";
                    parameters.NoRegistryCache = true;
                    parameters.NoLazyRegistryCacheLoading = true;
                    parameters.PluginCustomization = "custom.ini";
                    parameters.Perspective = "Main";
                    parameters.ShowLocation = true;
                    parameters.Refresh = true;
                    parameters.ConfigurationLocation = ConfigFile;
                });
            }
            finally
            {
                File.Delete(ConfigFile);
            }

            Assert.Equal("Core.Application", Core.Boot.BootLoader.Calls[0].Application);
            // The expected order lists the settings in the order they were set, with -data and the
            // workspace from the harness placed after -consolelog. Then come -configuration as a
            // file URI, the -firstuse caused by the Marked file, and finally -install with the
            // root URI. Flags such as -consolelog carry no value.
            Assert.Equal(new String[]
            {
                "-profile", "Default", "-consolelog", "-data", Harness.Workspace, "-dev", "bin,lib",
                "-debug", ".options", "-keyring", "ring", "-password", "secret", "-nl", "de_CH",
                "-noregistrycache", "-nolazyregistrycacheloading", "-plugincustomization", "custom.ini",
                "-perspective", "Main", "-showlocation", "-refresh",
                "-configuration", new Uri(ConfigFile).AbsoluteUri, "-firstuse", "-install", Harness.RootUri
            }, Harness.Arguments);
        }

        [Fact]
        public void TheConfigurationLocationNamesTheFileItsFolderOrTheCurrentFolder()
        {
            String current = Path.Combine(Harness.Folder, "Platform.cfg");
            Harness.WriteFile(ConfigFile, Marked);
            Harness.WriteFile(current, Marked);
            try
            {
                Assert.True(Read(parameters => parameters.ConfigurationLocation = ConfigFile));
                // A location that ends in a separator names a folder, and the -configuration URI
                // shows that Platform.cfg inside it was read.
                Assert.True(Read(parameters => parameters.ConfigurationLocation = ConfigFolder + Path.DirectorySeparatorChar));
                Assert.Equal(new Uri(ConfigFile).AbsoluteUri, Harness.Arguments[Array.IndexOf(Harness.Arguments, "-configuration") + 1]);
                // USER.DIR names the current folder, which Answering sets to Harness.Folder.
                Assert.True(Read(parameters => parameters.ConfigurationLocation = "USER.DIR"));
                Assert.Equal(new Uri(current).AbsoluteUri, Harness.Arguments[Array.IndexOf(Harness.Arguments, "-configuration") + 1]);
            }
            finally
            {
                File.Delete(ConfigFile);
                File.Delete(current);
            }
        }

        [Fact]
        public void WithoutALocationTheWorkspaceConfigurationComesBeforeTheRootOne()
        {
            String workspaceFile = Path.Combine(Harness.Workspace, "MetaData", "Config", "Platform.cfg");
            String rootFile = Path.Combine(Harness.Root, "Config", "Platform.cfg");
            Harness.WriteFile(rootFile, Marked);
            try
            {
                // With no location set, the Marked file in the install root's Config folder is the
                // one read.
                Assert.True(Read(parameters => { }));
                Harness.WriteFile(workspaceFile, "eof=eof");
                // Once a workspace MetaData/Config/Platform.cfg exists it wins over the root file,
                // and without a set location no -configuration argument is passed.
                Assert.False(Read(parameters => { }));
                Assert.DoesNotContain("-configuration", Harness.Arguments);
            }
            finally
            {
                File.Delete(workspaceFile);
                Directory.Delete(Path.GetDirectoryName(rootFile), true);
            }
        }

        [Fact]
        public void AFileWithoutItsEndMarkGivesWayToTheTmpThenTheBakCopy()
        {
            // This file has no eof=eof line, so it counts as incomplete.
            Harness.WriteFile(ConfigFile, "Bootstrap.Core.Boot=platform://base/Missing/");
            Harness.WriteFile(ConfigFile + ".bak", Marked);
            try
            {
                // The marked .bak copy is read in its place.
                Assert.True(Read(parameters => parameters.ConfigurationLocation = ConfigFile));
                Harness.WriteFile(ConfigFile + ".tmp", "eof=eof");
                // A .tmp copy, once present, is preferred over the .bak copy.
                Assert.False(Read(parameters => parameters.ConfigurationLocation = ConfigFile));
            }
            finally
            {
                Directory.Delete(ConfigFolder, true);
            }
        }

        [Fact]
        public void TheBootFolderOfTheConfigurationIsUsedWhereItHoldsCoreBoot()
        {
            String bootFolder = Path.Combine(Harness.Folder, "Other Install", "Plugins", "Core.Boot_2.0.0");
            Harness.MakeBootPlugIn(bootFolder, 280);
            Harness.WriteFile(ConfigFile, "Bootstrap.Core.Boot=" + new Uri(bootFolder + Path.DirectorySeparatorChar).AbsoluteUri, "eof=eof");
            try
            {
                // Width 280 shows the splash came from the configured boot folder, and the missing
                // -firstuse shows Core.Boot.dll was found there.
                Assert.Equal(280, Harness.SplashWidth(parameters => parameters.ConfigurationLocation = ConfigFile));
                Assert.DoesNotContain("-firstuse", Harness.Arguments);

                Harness.WriteFile(ConfigFile, "Bootstrap.Core.Boot=platform://base/Plugins/Core.Boot_1.0.0/", "eof=eof");
                Assert.False(Read(parameters => parameters.ConfigurationLocation = ConfigFile));
            }
            finally
            {
                Directory.Delete(ConfigFolder, true);
                Directory.Delete(Path.Combine(Harness.Folder, "Other Install"), true);
            }
        }
    }
}
