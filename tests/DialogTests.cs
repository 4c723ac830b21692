/*
 * Checks the dialog through a real launcher process, pressing Return or Escape on it.
 */
using System;
using System.IO;
using Xunit;

namespace Core.Launcher.Tests
{
    public class DialogTests
    {
        [Fact]
        public void SettingsConfirmedWithOKComeBackInTheNextLaunchersDialog()
        {
            Harness.Main(parameters =>
            {
                parameters.Locale = "fr_FR";
                parameters.DevClassPath = new String[] { "bin", "lib" };
                parameters.InDevelopmentMode = true;
            });
            Assert.Contains("fr_FR", Harness.Arguments);

            // Main saved the confirmed settings to Launcher.cfg in Harness.Folder, where the new
            // process starts. Its dialog loads those settings and passes them on.
            String output = Harness.Start("Return");

            Assert.Contains("-data " + Harness.Workspace + " -dev bin,lib -nl fr_FR -install", output);
        }

        [Fact]
        public void CancelEndsTheProgramWithNothingLaunched()
        {
            // Without a saved file, the dialog starts from defaults.
            File.Delete(Path.Combine(Harness.Folder, "Launcher.cfg"));

            Assert.DoesNotContain("Core.Boot stand-in", Harness.Start("Escape"));
        }
    }
}
