using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Launcher;
using Launcher.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Launcher.Tests
{
    /**
     * Runs the launcher in this process as a user would: answers its dialog with settings and
     * OK, and closes the message boxes it shows. The launcher keeps its parameters, lock file
     * and log file in statics, so every start here shares one folder and one workspace.
     */
    public static class Harness
    {
        public static readonly String Root = Path.GetDirectoryName(typeof(global::Launcher.Launcher).Assembly.Location);
        public static readonly String RootUri = new Uri(Root + Path.DirectorySeparatorChar).AbsoluteUri;
        public static readonly String Folder = Path.Combine(Path.GetTempPath(), "launcher tests " + Guid.NewGuid().ToString("N"));
        public static readonly String Workspace = Path.Combine(Folder, "Workspace");

        static Harness()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "libs"));
            foreach ( String library in Directory.GetFiles(Path.Combine(Root, "libs")))
            {
                File.Copy(library, Path.Combine(Folder, "libs", Path.GetFileName(library)));
            }
        }

        /** Writes the lines to the file, making its folder. */
        public static void WriteFile(String file, params String[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, lines);
        }

        /** Puts a blank Splash.bmp of the given width in the folder. */
        public static void MakeSplash(String folder, int width)
        {
            Directory.CreateDirectory(folder);
            using ( Bitmap bitmap = new Bitmap(width, 100))
            {
                bitmap.Save(Path.Combine(folder, "Splash.bmp"));
            }
        }

        /** Makes a boot plug-in folder: a copy of the stand-in's Core.Boot.dll and a Splash.bmp of the given width. */
        public static void MakeBootPlugIn(String folder, int splashWidth)
        {
            MakeSplash(folder, splashWidth);
            File.Copy(Path.Combine(Root, "Plugins", "Core.Boot_1.0.0", "Core.Boot.dll"), Path.Combine(folder, "Core.Boot.dll"));
        }

        /** Launcher.Main, answered OK with the given settings; returns the captions of the message boxes it showed. */
        public static List<String> Main(Action<StartupParams> settings)
        {
            return Answering(settings, () => global::Launcher.Launcher.Main());
        }

        /** A new Launcher, answered OK with the given settings, then one Run; returns what the boot loader returned. */
        public static Object Run(Action<StartupParams> settings)
        {
            Object result = null;
            Answering(settings, () => result = new global::Launcher.Launcher().Run());
            return result;
        }

        /** Runs as Run does and returns the width of the splash shown, which must be down after the run. */
        public static int SplashWidth(Action<StartupParams> settings)
        {
            Assert.Equal(0, Run(settings));
            Assert.False(Splash.Visible);
            return Splash.ClientSize.Width;
        }

        /** The arguments the boot loader got in its last call. */
        public static String[] Arguments
        {
            get { return Core.Boot.BootLoader.Calls[Core.Boot.BootLoader.Calls.Count - 1].Arguments; }
        }

        public static frmSplash Splash
        {
            get { return (frmSplash) Forms().Find(form => form is frmSplash); }
        }

        /** Starts the built launcher from Folder as a user does and presses the key on its dialog; returns what it printed. */
        public static String Start(String key)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "Core.Launcher.exe") + "\"");
            start.WorkingDirectory = Folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using ( Process launcher = Process.Start(start))
            {
                Task<String> output = launcher.StandardOutput.ReadToEndAsync();
                // Pressed again each second until the launcher ends: a key sent while the dialog is
                // still coming up can be lost.
                for ( int tries = 0; ! launcher.WaitForExit(1000); tries++)
                {
                    Assert.True(tries < 60, "the launcher did not end");
                    Process.Start("xdotool", "search --onlyvisible --name \"Start the platform\" windowfocus key " + key).WaitForExit();
                }
                Assert.Equal(0, launcher.ExitCode);
                return output.Result;
            }
        }

        private static List<String> Answering(Action<StartupParams> settings, Action start)
        {
            foreach ( Form form in Forms())
            {
                form.Dispose();
            }
            typeof(global::Launcher.Launcher).GetField("parameters", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new StartupParams());
            Core.Boot.BootLoader.Calls.Clear();
            Environment.CurrentDirectory = Folder;
            File.Delete("Launcher.cfg");

            List<String> messages = new List<String>();
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (sender, e) =>
            {
                foreach ( Form form in Forms())
                {
                    if ( form is frmLauncher && form.Visible)
                    {
                        StartupParams parameters = ((frmLauncher) form).Parameters;
                        parameters.WorkspaceLocation = Workspace;
                        settings(parameters);
                        ((Button) form.AcceptButton).PerformClick();
                    }
                    else if ( ! (form is frmSplash) && form.Visible)
                    {
                        messages.Add(form.Text);
                        form.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                start();
            }
            finally
            {
                timer.Dispose();
            }
            return messages;
        }

        private static List<Form> Forms()
        {
            List<Form> forms = new List<Form>();
            foreach ( Form form in Application.OpenForms)
            {
                forms.Add(form);
            }
            return forms;
        }
    }
}
