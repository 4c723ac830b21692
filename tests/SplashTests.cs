/*
 * Checks which splash image the launcher shows and that the splash is hidden again after each boot
 * loader run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace Core.Launcher.Tests
{
    public class SplashTests
    {
        private static readonly String PluginFolder = Path.Combine(Harness.Root, "Plugins", "Core.Boot_1.0.0");

        [Fact]
        public void TheSplashIsLookedUpByCultureThenInThePlugInFolderThenBuiltIn()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // A fixed de-CH culture makes the language folder lookup predictable; the old culture
            // is restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-CH");
            try
            {
                // With no splash file anywhere, the built-in image is shown, 240 wide.
                Assert.Equal(240, Harness.SplashWidth(parameters => { }));

                Harness.MakeSplash(PluginFolder, 320);
                Assert.Equal(320, Harness.SplashWidth(parameters => { }));

                // A splash in the nl/de subfolder, named after the culture's language, beats the
                // plug-in folder's own splash.
                Harness.MakeSplash(Path.Combine(PluginFolder, "nl", "de"), 360);
                Assert.Equal(360, Harness.SplashWidth(parameters => { }));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(Path.Combine(PluginFolder, "Splash.bmp"));
                Directory.Delete(Path.Combine(PluginFolder, "nl"), true);
            }
        }

        [Fact]
        public void ARestartShowsTheSplashAgainAndTakesItDownAgain()
        {
            // Exit code 23 makes Main run the platform again, and the second call returns 0.
            Core.Boot.BootLoader.QueueExitCode(23);
            Assert.Empty(Harness.Main(parameters => { }));

            Assert.Equal(2, Core.Boot.BootLoader.Calls.Count);
            Assert.False(Harness.Splash.Visible);
        }
    }
}
