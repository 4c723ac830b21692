/*
 * Starts a platform from a boot plugin assembly and restarts it for as long as it asks to be
 * restarted. Main redirects console output, then builds one Launcher, whose constructor shows the
 * parameter dialog. It loops through RunEclipse, which refuses to start when the workspace lock
 * file cannot be removed. Run then chains MakeCommandLine, ProcessConfiguration and BasicRun.
 * BasicRun locates the boot assembly, shows the splash and invokes the boot loader's static Run by
 * reflection, passing a callback that closes the splash. State is shared through the static
 * parameters filled by the dialog, the props and profileIndex filled while loading the
 * configuration, and the lazily computed lock and log files under the workspace MetaData
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net;
using System.Reflection;

using Launcher.Forms;
using log4net;
using log4net.Config;

namespace Launcher
{
    public class Launcher
    {
        /// <summary>
        /// log4net logger for this class; it carries entry traces and startup errors, separate from
        /// the platform Log file written by Log.
        /// </summary>
        private static ILog logger = LogManager.GetLogger(typeof(Launcher));

        private const String PLATFORM_URI = "platform://base/";//$NON-NLS-1$

        // exit codes - keep in sync with Location
        private const int STARTUP_PROBLEM_EXIT_CODE = 13;
        /// <summary>
        /// Returned by RunEclipse itself when the workspace lock file exists and could not be
        /// deleted; Main then reports another running session.
        /// </summary>
        private const int IS_RUNNING_EXIT_CODE = 15;
        /// <summary>
        /// Any run returning this code makes Main run the platform again with the same launcher and
        /// parameters.
        /// </summary>
        private const int RESTART_EXIT_CODE = 23;

        // Splash
        private frmSplash splashForm = new frmSplash();
        /// <summary>
        /// Makes TakeDownSplash act at most once per shown splash; HandleSplash resets it to false
        /// each time a splash is started.
        /// </summary>
        private bool splashDown = false;
        /// <summary>
        /// Callback handed to the boot loader's Run; invoking it closes this launcher's splash
        /// through TakeDownSplash.
        /// </summary>
        private Java.Lang.IExecutable endSplashHandler;

        // Logging
        private static StreamWriter logStream = null;
        /// <summary>
        /// True until the first Log call writes the "!SESSION" header, so that header appears once
        /// per process.
        /// </summary>
        private static bool newSession = true;

        /// <summary>
        /// Set lazily by ComputeLogFileLocation; OpenLogFile sets it back to null after an open
        /// failure, so the next Log call recomputes it.
        /// </summary>
        private static FileInfo logFile;

        // lock file - used to lock control of metadata area

        private static FileInfo lockFile;

        // Locations
        private Java.Util.Properties props = new Java.Util.Properties();
        /// <summary>
        /// Absolute URI of Core.Boot.dll taken from the "Bootstrap.Core.Boot" property by
        /// ProcessConfiguration; while null, GetBootPath searches the Plugins directory under the
        /// root instead.
        /// </summary>
        private string bootLocation;
        /// <summary>
        /// Cached absolute URI of the launcher's directory, ending in "/"; set by RootUri and used
        /// as the "-install" argument.
        /// </summary>
        private string rootLocation;

        // Profile
        private Dictionary<string, string> profileIndex = new Dictionary<string, string>();

        // The startup parameters
        private static StartupParams parameters = new StartupParams();

        /// <summary>
        /// Idempotent: the splashDown flag stops a second StopSplash, for example when the boot
        /// loader's callback and the failure path in RunEclipse both call it.
        /// </summary>
        private void TakeDownSplash()
        {
            if ( splashDown)
            {
                return;
            }

            splashForm.StopSplash();

            splashDown = true;
        }

        /// <summary>
        /// Searches from the most specific locale directory to the least. For culture "de-DE" with
        /// '\' as separator it tries nl\de\DE\Splash.bmp in every search path, then
        /// nl\de\Splash.bmp, then plain Splash.bmp, and returns the first existing file's full
        /// name, or null when none exists.
        /// </summary>
        private String LookupSplash(String[] searchPath)
        {
            if ( searchPath == null)
            {
                return null;
            }

            // Culture names such as "en-US" become nested directory names such as "en\US"; the
            // invariant culture gives "", so only Splash.bmp is tried.
            string nl = Thread.CurrentThread.CurrentCulture.ToString();
            nl = nl.Replace('-', Path.DirectorySeparatorChar);

            while ( nl != null)
            {
                String candidate;

                if ( nl.Length == 0)
                {
                    candidate = "Splash.bmp";
                }
                else
                {
                    candidate = "nl" + Path.DirectorySeparatorChar + nl + Path.DirectorySeparatorChar + "Splash.bmp";
                }

                // Within one locale level the search paths are tried in array order, so earlier
                // entries take precedence.
                for ( int i = 0; i < searchPath.Length; ++i)
                {
                    String candidateFilename = Path.Combine(searchPath[i], candidate);

                    FileInfo candidateFile = new FileInfo(candidateFilename);

                    if ( candidateFile.Exists)
                    {
                        return candidateFile.FullName;
                    }
                }

                // If there was no country or no variant, there 
                // cannot be a variant file, so quit now.

                if ( nl.Length == 0)
                {
                    // The bare Splash.bmp level has been tried, which ends the loop.
                    nl = null;
                }
                else
                {
                    // Drops the last locale segment, e.g. "de\DE" becomes "de" and "de" becomes
                    // "".
                    int i = nl.LastIndexOf(Path.DirectorySeparatorChar);

                    if ( i == -1)
                    {
                        nl = "";
                    }
                    else
                    {
                        nl = nl.Substring(0, i);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers a splash found under the profile roots; otherwise it looks in the plugin
        /// directory that holds the first boot path entry. For
        /// "C:\App\Plugins\Core.Boot_1.0\Core.Boot.dll" the match on "Plugins\" plus the next
        /// separator yields "C:\App\Plugins\Core.Boot_1.0" as the only search path.
        /// </summary>
        private String GetSplashPath(Uri[] bootPath)
        {
            String[] profile = ProfileRoot;

            String splash = LookupSplash(profile);

            if ( splash != null)
            {
                return splash;
            }

            // Only the first boot path entry is consulted; the last "Plugins" segment in its local
            // path is the one matched.
            String tmpBaseWithoutPlugins = bootPath[0].LocalPath;

            int index = tmpBaseWithoutPlugins.LastIndexOf("Plugins" + Path.DirectorySeparatorChar);

            if ( index != -1)
            {
                // now jump to the next directory separator

                int endIndex = tmpBaseWithoutPlugins.IndexOf(Path.DirectorySeparatorChar, index + "Plugins".Length + 1);

                // strip the necessary part and lookup the splash by default then ...
                if ( endIndex != -1)
                {
                    tmpBaseWithoutPlugins = tmpBaseWithoutPlugins.Substring(0, endIndex);

                    String[] defaultProfile = { tmpBaseWithoutPlugins };

                    return LookupSplash(defaultProfile);
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses and shows the splash picture before the boot loader starts; when no file is
        /// found, GetImage falls back to the bitmap embedded in this assembly.
        /// </summary>
        private void HandleSplash(Uri[] bootPath)
        {
            String path = GetSplashPath(bootPath);

            if (parameters.Debug)
            {
                if ( path == null)
                {
                    logger.Info("Startup: using built-in splash screen.");
                }
                else
                {
                    logger.Info("Startup: splash path = " + path);
                }
            }

            // A null path selects the embedded resource inside GetImage, so a picture is shown in
            // either case.
            Image image = GetImage(path);

            splashForm.SetPicture(image);
            
            splashForm.StartSplash();

            splashDown = false;
        }

        /// <summary>
        /// Decodes the picture either from the manifest resource named in the code or from the
        /// given file, which is opened in FileMode.Open and must therefore already exist.
        /// </summary>
        private Image GetImage(String path)
        {
            Stream input;

            if ( path == null)
            {
                input = Assembly.GetExecutingAssembly().GetManifestResourceStream("Core.Launcher.Bitmaps.Splash.bmp");
            }
            else
            {
                input = new FileStream(path, FileMode.Open);
            }

            return Image.FromStream(input);
        }

        /// <summary>
        /// Decides whether another session holds the workspace. It tries to delete the lock file
        /// and ignores any error, so the result is true only when the file still exists after that
        /// attempt, e.g. when the delete was refused.
        /// </summary>
        private static bool AlreadyRunning
        {
            get
            {
                logger.Debug("(Get)AlreadyRunning - entry");
                if ( lockFile == null)
                {
                    ComputeLockFileLocation();
                }

                // FileInfo keeps what it first saw of the file, so each look refreshes it.
                lockFile.Refresh();

                if ( lockFile.Exists)
                {
                    try
                    {
                        lockFile.Delete();
                    }
                    catch
                    {
                    }
                }

                // Refreshed again so Exists reflects the delete attempt rather than the state
                // cached before it.
                lockFile.Refresh();

                return lockFile.Exists;
            }
        }

        /// <summary>
        /// Called by Main after every run, whatever its exit code; delete errors are ignored and
        /// the location is computed on first use.
        /// </summary>
        private static void RemoveLockFile()
        {
            logger.Debug("RemoveLockFile - entry");
            if ( lockFile == null)
            {
                ComputeLockFileLocation();
            }

            lockFile.Refresh();

            if ( lockFile.Exists)
            {
                try
                {
                    lockFile.Delete();
                }
                catch
                {
                }
            }
        }

        private Uri RootUri
        {
            get
            {
                logger.Debug("(Get)RootUri - entry");
                if ( rootLocation != null)
                {
                    return new Uri(rootLocation);
                }

                Uri codeLocation = new Uri(Assembly.GetExecutingAssembly().Location);

                FileInfo launcherFile = new FileInfo(codeLocation.LocalPath);

                String path = launcherFile.DirectoryName;

                // The trailing "/" matters: when a Uri is resolved against a base without it, the
                // base's last segment is replaced instead of being kept as a directory.
                path = path.Replace(Path.DirectorySeparatorChar, '/');
                if ( ! (path.EndsWith("/")))
                {
                    path += "/";
                }

                UriBuilder builder = new UriBuilder(codeLocation);
                builder.Path = path;

                codeLocation = builder.Uri;

                rootLocation = codeLocation.AbsoluteUri;

                logger.Debug("(Get)RootUri: result = " + codeLocation.AbsoluteUri);

                return codeLocation;
            }
        }

        /// <summary>
        /// A non-empty Profile parameter wins; otherwise the "Profile.Default.ID" configuration
        /// property is used; null when neither is set.
        /// </summary>
        private String ProfileIdentifier
        {
            get
            {
                logger.Debug("(Get)ProfileIdentifier - entry");
                if ( (parameters.Profile != null) && (parameters.Profile.Length != 0))
                {
                    return parameters.Profile;
                }

                String id;

                id = props.GetProperty("Profile.Default.ID");

                if ( id != null)
                {
                    return id;
                }

                return null;
            }
        }

        /**
        * Compute the root location of the profile we are using.
        */

        private string[] ProfileRoot
        {
            // Maps the profile ID to its index through profileIndex and reads
            // "Profile.<n>.Root.0", ".Root.1" and so on until a key is missing. Each value is
            // passed through Resolve and kept only if it is a file URI. Values that fail to parse
            // are skipped without ending the loop. With a null index the key becomes
            // "Profile..Root.0". Returns null when no root survives.
            get
            {
                logger.Debug("(Get)ProfileRoot - entry");
                String profile = ProfileIndex(ProfileIdentifier);

                String root;
                root = props.GetProperty("Profile." + profile + ".Root.0");

                if ( root == null)
                {
                    return null;
                }

                List<string> list = new List<string>();

                Uri location = null;

                // The loop starts its counter at 1 because root already holds entry 0; each pass
                // reads the next key at its end.
                for ( int index = 1; root != null; ++index)
                {
                    try
                    {
                        root = Resolve(root);
                        location = new Uri(root);

                        if ( location.IsFile)
                        {
                            list.Add(location.LocalPath);
                        }
                    }
                    catch
                    {
                    }

                    // Reads the next numbered root; a missing key yields null and ends the loop.
                    root = props.GetProperty("Profile." + profile + ".Root." + index);
                }

                if ( list.Count > 0)
                {
                    return list.ToArray();
                }
                else
                {
                    return null;
                }
            }
        }

        /**
        * Constructor that shows the launcher dialog.
        */
        public Launcher()
        {
            // Created before the dialog so the same callback object serves every restart of this
            // launcher.
            endSplashHandler = new EndSplashExecutable(this);
            frmLauncher frmLauncher = new frmLauncher();
            // The dialog edits the shared static parameters object, which every later step reads,
            // including the static lock and log location methods.
            frmLauncher.Parameters = parameters;

            DialogResult result = frmLauncher.ShowDialog();

            // Cancel ends the program with nothing launched.
            if ( result == DialogResult.Cancel)
            {
                Environment.Exit(0);
            }
        }

        /**
         * The main entrance to the executable.
         */

        [ LoaderOptimization(LoaderOptimization.MultiDomain)]
        [STAThread]
        public static void Main()
        {
            // Runs before any form is created, so the dialog and splash use visual styles.
            Application.EnableVisualStyles();

            // First make sure the log dir exists.

            DirectoryInfo logFileDir = new DirectoryInfo("Logs");

            if ( ! logFileDir.Exists)
            {
                logFileDir.Create();
            }

            // Console output and errors go to timestamped files under "Logs" relative to the
            // current directory. Colons and slashes are replaced because the time string is part
            // of a file name.
            Console.SetOut(new Writer(logFileDir.FullName + Path.DirectorySeparatorChar + "logConsoleOut " + DateTime.Now.ToString().Replace(':', '_').Replace('/', '_') + ".txt", true, Console.Out));
            Console.SetError(new Writer(logFileDir.FullName + Path.DirectorySeparatorChar + "logConsoleError " + DateTime.Now.ToString().Replace(':', '_').Replace('/', '_') + ".txt", true, Console.Error));

            // Loaded from the libs folder relative to the current directory before the Launcher is
            // constructed, because its field initializers create Java.Util.Properties objects.
            Assembly.LoadFrom("libs/IKVM.GNU.Classpath.dll");
            Assembly.LoadFrom("libs/IKVM.Runtime.dll");

            // log4net basic setup; logger output before this point is not configured.
            BasicConfigurator.Configure();

            // The dialog appears once here; restarts reuse the same launcher and its parameters.
            Launcher launcher = new Launcher();
            // Seeded with the restart code so the loop body runs at least once.
            int returnCode = RESTART_EXIT_CODE;

            while ( returnCode == RESTART_EXIT_CODE)
            {
                returnCode = RunEclipse(launcher);

                // The lock is removed after every run, so a restart or a later start finds no
                // stale lock left by this process.
                RemoveLockFile();

                // Decide whether or not to restart the app.
                switch ( returnCode)
                {
                    // An exit code of 0 ends the loop and restart repeats it; codes not listed
                    // here also end the loop, without a message.
                    case 0:
                    case RESTART_EXIT_CODE:
                        break;
                    // A startup failure shows a message and ends Main without retrying.
                    case STARTUP_PROBLEM_EXIT_CODE:
                        MessageBox.Show("Problems occured during startup. Check the \"Log\" file\n in the \"MetaData\" directory of your workspace.", "Problems occured while starting the platform", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    // Reached when AlreadyRunning reported a lock file that could not be deleted.
                    case IS_RUNNING_EXIT_CODE:
                        MessageBox
                            .Show("Another session is already running in the associated workspace.\nIf this is not the case, please delete the \"Lock\" file in the\nworkspace \"MetaData\" directory and try starting the platform again.",
                            "Already running in that workspace!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                }
            }
        }

        /// <summary>
        /// Wraps one platform run: it returns IS_RUNNING_EXIT_CODE without starting when the lock
        /// cannot be removed, and STARTUP_PROBLEM_EXIT_CODE on any exception. Otherwise it returns
        /// the run's result, where anything other than a boxed int, including null, counts as 0.
        /// </summary>
        private static int RunEclipse(Launcher launcher)
        {
            logger.Debug("RunEclipse - entry");
            Object result = null;

            if ( AlreadyRunning)
            {
                return IS_RUNNING_EXIT_CODE;
            }

            try
            {
                result = launcher.Run();
            }
            catch ( Exception e)
            {
                // The boot loader may have failed before calling the end-splash callback, so the
                // splash is closed here.
                launcher.TakeDownSplash();

                logger.Fatal("Exception launching the Platform", e);

                // Written to the platform Log file in the workspace MetaData directory in addition
                // to log4net, first the text and then the exception with its stack.
                Log("Exception launching the Platform");
                Log(e);

                return STARTUP_PROBLEM_EXIT_CODE;
            }

            return (result is int) ? (int) result : 0;
        }

        /// <summary>
        /// Converts the dialog parameters into platform arguments in a fixed order; each option
        /// appears only when its parameter is set. For example DevClassPath {"bin","lib/x.jar"} in
        /// development mode yields "-dev" followed by "bin,lib/x.jar".
        /// </summary>
        private List<String> MakeCommandLine()
        {
            logger.Debug("MakeCommandLine - entry");
            List<String> result = new List<String>();

            if ( parameters.Profile != null)
            {
                result.Add("-profile");
                result.Add(parameters.Profile);
            }

            if ( parameters.ConsoleLog)
            {
                result.Add("-consolelog");
            }

            if ( parameters.WorkspaceLocation != null)
            {
                result.Add("-data");
                result.Add(parameters.WorkspaceLocation);
            }

            if ( parameters.InDevelopmentMode)
            {
                // "-dev" is passed alone when no development class path is given.
                result.Add("-dev");
                if ( parameters.DevClassPath != null)
                {
                    StringBuilder buffer = new StringBuilder();
                    for ( int i = 0; i < parameters.DevClassPath.Length; i++)
                    {
                        buffer.Append(parameters.DevClassPath[i]);
                        if ( i < parameters.DevClassPath.Length - 1)
                        {
                            buffer.Append(",");
                        }
                    }
                    result.Add(buffer.ToString());
                }
            }

            if ( parameters.Debug)
            {
                result.Add("-debug");
                // The debug options value follows "-debug" as a separate argument only when
                // present.
                if ( parameters.DebugOptions != null)
                {
                    result.Add(parameters.DebugOptions);
                }
            }

            // "-keyring" is always followed by a "-password" pair, taken from the Password
            // parameter as it is.
            if ( parameters.KeyRing != null)
            {
                result.Add("-keyring");
                result.Add(parameters.KeyRing);
                result.Add("-password");
                result.Add(parameters.Password);
            }

            if ( parameters.Locale != null)
            {
                result.Add("-nl");
                result.Add(parameters.Locale);
            }

            if ( parameters.NoRegistryCache == true)
            {
                result.Add("-noregistrycache");
            }

            if ( parameters.NoLazyRegistryCacheLoading == true)
            {
                result.Add("-nolazyregistrycacheloading");
            }

            if ( parameters.PluginCustomization != null)
            {
                result.Add("-plugincustomization");
                result.Add(parameters.PluginCustomization);
            }

            // is there a default perspective?
            if ( parameters.Perspective != null)
            {
                result.Add("-perspective");
                result.Add(parameters.Perspective);
            }

            if ( parameters.ShowLocation == true)
            {
                result.Add("-showlocation");
            }

            if ( parameters.Refresh == true)
            {
                result.Add("-refresh");
            }

            return result;
        }

        /// <summary>
        /// Order matters: the boot path must be known before the splash lookup, which uses its
        /// first entry, and before the loader type is searched. The boot loader's static Run gets
        /// the application parameter, two nulls, the built arguments and the end-splash callback.
        /// </summary>
        private Object BasicRun(String[] args)
        {
            logger.Debug("BasicRun - entry");

            Uri[] path = GetBootPath(bootLocation);

            HandleSplash(path);

            Type bootLoaderType = GetBootLoader(path);

            // The signature must match exactly; a boot loader without this Run overload gives a
            // null method here.
            MethodInfo method = bootLoaderType.GetMethod("Run", new Type[] { typeof(String), typeof(Uri), typeof(String), typeof(String[]), typeof(Java.Lang.IExecutable) });

            Object result;

            try
            {
                // For a static method the target passed to Invoke is ignored, so passing the Type
                // object has no effect on the call.
                result = method.Invoke(bootLoaderType, new Object[] { parameters.Application, null, null, args, endSplashHandler });
            }
            catch ( TargetInvocationException e)
            {
                logger.Error("BasicRun", e);

                // An ApplicationException from inside the boot loader is rethrown unwrapped; any
                // other failure propagates still wrapped in the TargetInvocationException.
                if ( e.GetBaseException() is ApplicationException)
                {
                    throw e.GetBaseException();
                }
                else
                {
                    throw e;
                }
            }

            return result;
        }

        /**
         * Builds the command line, processes the configuration and runs the boot loader.
         */

        public virtual Object Run()
        {
            // Builds user arguments first so ProcessConfiguration can append the configuration,
            // first-use and install arguments after them.
            logger.Debug("Run - entry");
            List<String> passThruArgs = MakeCommandLine();

            String[] configArgs = ProcessConfiguration(passThruArgs);

            return BasicRun(configArgs);
        }

        /**
         * Process the configuration file looking for things like where to find
         * the boot assembly
         * @param passThruArgs command line args
         * @return arguments to pass to boot;
         */

        private String[] ProcessConfiguration(List<String> passThruArgs)
        {
            logger.Debug("ProcessConfiguration - entry");
            bool isFirstUse = false;

            if ( rootLocation == null)
            {
                // RootUri either returns a value or throws, so rootLocation is set from here on.
                rootLocation = RootUri.AbsoluteUri;
            }

            Uri configLocation = null;

            if ( (parameters.ConfigurationLocation != null) && (parameters.ConfigurationLocation.Trim().Length != 0))
            {
                // Separators are normalized first, so the trailing "/" test and Uri parsing below
                // see forward slashes.
                parameters.ConfigurationLocation = parameters.ConfigurationLocation.Replace(Path.DirectorySeparatorChar, '/');

                // The caseless value "user.dir" means Platform.cfg in the current directory.
                if ( Java.Support.Support.CaselessStringEquals(parameters.ConfigurationLocation, "user.dir"))
                {
                    String configuration;

                    configuration = Environment.CurrentDirectory;

                    if ( ! (configuration.EndsWith("" + Path.DirectorySeparatorChar)))
                    {
                        configuration += Path.DirectorySeparatorChar;
                    }

                    configLocation = new Uri(Path.Combine(configuration, "Platform.cfg"));
                }
                else
                {
                    if ( parameters.ConfigurationLocation.EndsWith("/")
                        || parameters.ConfigurationLocation.EndsWith("" + Path.DirectorySeparatorChar))
                    {
                        configLocation = new Uri(new Uri(parameters.ConfigurationLocation), "Platform.cfg");
                    }
                    else
                    {
                        // Without a trailing separator the value is taken as the configuration
                        // file itself.
                        configLocation = new Uri(parameters.ConfigurationLocation);
                    }
                }
            }

            // A null configLocation makes LoadConfiguration search the workspace and then the
            // root.
            LoadConfiguration(configLocation);

            String location = LoadAttribute(props, "Bootstrap.Core.Boot", null);

            if ( location != null)
            {
                try
                {
                    location = Resolve(location);
                    Uri url = new Uri(location);
                    Uri fileUrl = new Uri(url, "Core.Boot.dll");

                    if ( url.IsFile)
                    {
                        FileInfo file = new FileInfo(fileUrl.LocalPath);

                        if ( file.Exists)
                        {
                            bootLocation = fileUrl.AbsoluteUri;
                        }
                        else
                        {
                            // A file URI without the assembly marks a first use and leaves
                            // bootLocation null, so GetBootPath searches the Plugins directory.
                            isFirstUse = true;
                        }
                    }
                    else
                    {
                        // A location that is not a file is accepted without checking that the
                        // assembly exists.
                        bootLocation = fileUrl.AbsoluteUri;
                    }
                }
                catch
                {
                }
            }

            if ( (configLocation == null) && (rootLocation == null))
            {
                return passThruArgs.ToArray();
            }

            if ( configLocation != null)
            {
                // The configuration argument is added only when a location was chosen from the
                // parameters, not for the file found by LoadConfiguration's own search.
                passThruArgs.Add("-configuration");
                passThruArgs.Add(configLocation.AbsoluteUri);
            }

            if ( isFirstUse)
            {
                passThruArgs.Add("-firstuse");
            }

            if ( rootLocation != null)
            {
                passThruArgs.Add("-install");
                passThruArgs.Add(rootLocation);
            }

            return passThruArgs.ToArray();
        }

        /// <summary>
        /// Returns the index recorded by Load for the given ID as a string, e.g. with
        /// Profile.0.ID=A and Profile.1.ID=B, "B" maps to "1". Returns null for a null or unknown
        /// ID.
        /// </summary>
        private String ProfileIndex(String id)
        {
            logger.Debug("ProfileIndex - entry: input = " + id);
            if ( id == null)
            {
                return null;
            }

            String profile;

            if ( profileIndex.TryGetValue(id, out profile))
            {
                return profile;
            }

            return null;
        }

        /// <summary>
        /// The workspace is the WorkspaceLocation parameter when non-empty, else "Workspace" under
        /// the current directory; the result is its "MetaData" subdirectory, which is not created
        /// here.
        /// </summary>
        private static DirectoryInfo ComputeMetadataLocation()
        {
            logger.Debug("ComputeMetadataLocation - entry");
            DirectoryInfo workspaceDir = null;

            if ( (parameters.WorkspaceLocation != null) && (parameters.WorkspaceLocation.Length != 0))
            {
                workspaceDir = new DirectoryInfo(parameters.WorkspaceLocation);
            }

            if ( workspaceDir == null)
            {
                workspaceDir = new DirectoryInfo(Path.Combine(Environment.CurrentDirectory, "Workspace"));
            }

            return new DirectoryInfo(Path.Combine(workspaceDir.FullName, "MetaData"));
        }

        /**
         * Compute the lock file location
             */

        private static void ComputeLockFileLocation()
        {
            // Computed once per process; later changes to WorkspaceLocation do not move the lock
            // file.
            logger.Debug("ComputeLockFileLocation - entry");
            if ( lockFile != null)
            {
                return;
            }

            DirectoryInfo directory = ComputeMetadataLocation();

            lockFile = new FileInfo(Path.Combine(directory.FullName, "Lock"));

            // The MetaData directory is created so that it exists from the first lock check
            // onward.
            if ( ! directory.Exists)
            {
                directory.Create();
            }
        }

        /**
         * Gets the Boot loader from the Boot plugin.
         */
        public virtual Type GetBootLoader(Uri[] path)
        {
            // The type is looked up by its full name through an AssemblyLoader built over the boot
            // path URIs.
            logger.Debug("GetBootLoader - entry");
            Java.Lang.AssemblyLoader assemblyLoader = new Java.Lang.AssemblyLoader(path);

            return assemblyLoader.SearchType("Core.Boot.BootLoader");
        }

        /**
         * Load properties from a URL
         */

        private Java.Util.Properties LoadProperties(Uri uri)
        {
            // Tries the file itself, then the same name with ".tmp", then with ".bak". The first
            // that loads and passes the "eof" check wins, e.g. a missing Platform.cfg with a valid
            // Platform.cfg.bak uses the backup. When all three fail, the error from the first
            // attempt is rethrown.
            logger.Debug("LoadProperties - entry: input = " + uri.AbsoluteUri);
            Java.Util.Properties result = null;

            Exception savedException = null;

            try
            {
                result = Load(uri, null);
            }
            catch ( Exception t)
            {
                savedException = t;

                try
                {
                    result = Load(uri, ".tmp");
                }
                catch
                {
                    try
                    {
                        result = Load(uri, ".bak");
                    }
                    catch
                    {
                        throw savedException;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Appends the suffix to the URI path, reads the properties from a local file or through a
        /// web request, and requires a property "eof" with value "eof". A file without that marker
        /// throws IOException, so LoadProperties moves on to the next candidate.
        /// </summary>
        private Java.Util.Properties Load(Uri uri, String suffix)
        {
            logger.Debug("Load - entry: input = " + uri.AbsoluteUri);
            if ( (suffix != null) && (suffix.Length != 0))
            {
                UriBuilder builder = new UriBuilder(uri);
                builder.Path += suffix;
                uri = builder.Uri;
            }

            Java.Util.Properties properties = new Java.Util.Properties();

            Stream istream = null;

            try
            {
                if ( uri.IsFile)
                {
                    // FileMode.Open throws when the file is missing, which sends LoadProperties to
                    // its fallbacks.
                    istream = new FileStream(uri.LocalPath, FileMode.Open);
                }
                else
                {
                    WebResponse response = WebRequest.Create(uri).GetResponse();
                    istream = response.GetResponseStream();
                }

                properties.Load(istream);

                // The marker check runs after loading, so a file read only partly still fails
                // here.
                if ( ! "eof".Equals(properties.GetProperty("eof")))
                {
                    throw new IOException();
                }
            }
            finally
            {
                // The stream is closed even when loading or the marker check throws; close errors
                // are ignored.
                if ( istream != null)
                {
                    try
                    {
                        istream.Close();
                    }
                    catch
                    {
                    }
                }
            }

            if ( properties != null)
            {
                // Records "Profile.<n>.ID" for n = 0, 1, … until a key is missing, mapping each ID
                // to "n". The dictionary is an instance field, so IDs from every file loaded this
                // way accumulate, and a repeated ID takes the later index.
                string id = properties.GetProperty("Profile.0.ID");
                for ( int index = 1; id != null; ++index)
                {
                    profileIndex[id] = Convert.ToString(index - 1);
                    id = properties.GetProperty("Profile." + index + ".ID");
                }
            }

            return properties;
        }

        /// <summary>
        /// Returns the trimmed property value, or dflt when the properties or the key are missing.
        /// </summary>
        private String LoadAttribute(Java.Util.Properties p, String name, String dflt)
        {
            logger.Debug("LoadAttribute - entry");
            if ( p == null)
            {
                return dflt;
            }

            String value = p.GetProperty(name);

            if ( value == null)
            {
                return dflt;
            }
            else
            {
                return value.Trim();
            }
        }

        // Load the configuration information.

        private void LoadConfiguration(Uri uri)
        {
            // With no URI it tries Workspace\MetaData\Config\Platform.cfg, falling back to the
            // default workspace under the current directory. If that load throws, it tries
            // Config\Platform.cfg under the root. Failures are only logged in debug mode, and
            // props keeps its previous content, initially empty.
            logger.Debug("LoadConfiguration - entry");
            // First try the specified configuration.
            if ( uri == null)
            {
                // If a configuration was not specifed see if the configuration exists in the 
                // workspace or root. This is done becuase figuring out the workspace can be
                // complicated and not look at the same location this method does.

                String working = parameters.WorkspaceLocation;
                if ( (working == null) || (working.Length == 0))
                {
                    working = Path.Combine(Environment.CurrentDirectory, "Workspace");

                    if ( ! working.EndsWith("" + Path.DirectorySeparatorChar))
                    {
                        working += Path.DirectorySeparatorChar;
                    }
                }

                // Ensures the trailing separator also when the workspace came from the parameters.
                if ( ! (working.EndsWith("" + Path.DirectorySeparatorChar))) //$NON-NLS-1$
                    working += Path.DirectorySeparatorChar;

                try
                {
                    FileInfo file = new FileInfo(Path.Combine(Path.Combine(Path.Combine(working, "MetaData"), "Config"), "Platform.cfg"));
                    // A UriBuilder with the file scheme and the full local path produces a file
                    // URI for LoadProperties.
                    UriBuilder builder = new UriBuilder();
                    builder.Scheme = Uri.UriSchemeFile;
                    builder.Path = file.FullName;
                    uri = builder.Uri;

                    props = LoadProperties(uri);

                    if ( parameters.Debug)
                    {
                        logger.Debug("Startup: using configuration " + uri.AbsoluteUri);
                    }
                }
                catch
                {
                    // Try relative to the rootLocation
                    try
                    {
                        String root = RootUri.LocalPath;
                        if ( ! (root.EndsWith("" + Path.DirectorySeparatorChar)))
                        {
                            root += Path.DirectorySeparatorChar;
                        }

                        FileInfo file = new FileInfo(Path.Combine(Path.Combine(root, "Config"), "Platform.cfg"));
                        UriBuilder builder = new UriBuilder();
                        builder.Scheme = Uri.UriSchemeFile;
                        builder.Path = file.FullName;
                        uri = builder.Uri;

                        props = LoadProperties(uri);

                        if ( parameters.Debug)
                        {
                            logger.Debug("Startup: using configuration " + uri.AbsoluteUri);
                        }
                    }
                    catch ( Exception e)
                    {
                        if ( parameters.Debug)
                        {
                            logger.Debug("Startup: unable to load configuration", e);
                        }
                    }
                }
            }
            else
            {
                // An explicit configuration has no fallback location; its failure leaves props
                // unchanged.
                try
                {
                    props = LoadProperties(uri);

                    if ( parameters.Debug)
                    {
                        logger.Debug("Startup: using configuration " + uri.AbsoluteUri);
                    }
                }
                catch ( Exception e)
                {
                    if ( parameters.Debug)
                    {
                        logger.Debug("Startup: unable to load configuration", e);
                    }
                }
            }
        }

        /**
         * Perform a standard search in the base directory provided for location of the boot plugin.
         * Throws if it could not be found.
         */

        private String SearchForBoot(String start)
        {
            // Picks the highest versioned directory named "Core.Boot*" under start\Plugins, with
            // the version taken after the first '_'. For Core.Boot_1.2.0 and Core.Boot_1.10.0 the
            // numeric comparison of {1,2,0,""} with {1,10,0,""} selects 1.10.0. The result uses
            // forward slashes and ends in "/", e.g. "C:/App/Plugins/Core.Boot_1.10.0/".
            logger.Debug("SearchForBoot - entry: input = " + start);
            DirectoryInfo plugins = new DirectoryInfo(Path.Combine(start, "Plugins"));
            // GetDirectories throws when the Plugins directory itself is missing.
            DirectoryInfo[] candidates = plugins.GetDirectories("Core.Boot*");

            if ( (candidates == null) || (candidates.Length == 0))
            {
                throw new SystemException("Could not find bootstrap code. Check location of Boot plug-in or specify Boot location.");
            }

            // Pick the candidate that has the highest version number
            String result = null;
            Object[] maxVersion = null;

            for ( int i = 0; i < candidates.Length; i++)
            {
                string name = candidates[i].Name;
                int index = name.IndexOf('_');
                string fileVersion;

                if ( index == -1)
                {
                    // A name without '_' gets version {0,0,0,""}, the lowest possible.
                    fileVersion = "";
                }
                else
                {
                    fileVersion = name.Substring(index + 1);
                }

                Object[] candidateVersion = GetVersionElements(fileVersion);

                if ( maxVersion == null)
                {
                    result = candidates[i].FullName;
                    maxVersion = candidateVersion;
                }
                else if ( CompareVersion(maxVersion, candidateVersion) < 0)
                {
                    result = candidates[i].FullName;
                    maxVersion = candidateVersion;
                }
            }

            if ( result == null)
            {
                throw new SystemException("Could not find bootstrap code. Check location of Boot plug-in or specify Boot location.");
            }

            return result.Replace(Path.DirectorySeparatorChar, '/') + "/";
        }

        /**
         * Returns the array of urls for dev mode.  It will look in the user specified devClassPath,
         * followed by the boot assembly and add them to an URL array.
         */

        private Uri[] GetDevPath(Uri baseUri)
        {
            // Outside development mode, or with no development class path, it returns
            // Core.Boot.dll under the base without checking that it exists. Otherwise each class
            // path entry appended to the base is kept only if it is an existing file, and
            // Core.Boot.dll is added last if it exists, so the result may be empty.
            logger.Debug("GetDevPath - entry: input = " + baseUri.AbsoluteUri);
            Uri result;

            String prefix = baseUri.AbsoluteUri;

            if ( ! (parameters.InDevelopmentMode) || (parameters.DevClassPath == null) || (parameters.DevClassPath.Length == 0))
            {
                result = new Uri(prefix + "Core.Boot.dll");

                return new Uri[] { result };
            }

            // add the entries from user specified class path
            String[] devClassPath = parameters.DevClassPath;

            List<Uri> list = new List<Uri>(devClassPath.Length);

            for ( int i = 0; i < devClassPath.Length; i++)
            {
                String entry = prefix + devClassPath[i];

                result = new Uri(entry);

                // File.Exists is false for directories, so a directory entry such as "bin" is not
                // added.
                if ( File.Exists(result.LocalPath))
                {
                    list.Add(result);
                }
            }

            // add the boot assembly

            result = new Uri(prefix + "Core.Boot.dll");

            if ( new FileInfo(result.LocalPath).Exists)
            {
                list.Add(result);
            }

            return list.ToArray();
        }

        /**
         * Returns the array of URLs that can be passed to create the boot class loader.
         * The URLs are determined by the configured boot location if there is one,
         * otherwise by searching the plugins below the root location.
         */

        private Uri[] GetBootPath(String baseLocation)
        {
            // A configured boot location is used as the whole path without checks. Otherwise
            // SearchForBoot scans the root's Plugins directory and GetDevPath builds the list from
            // the chosen plugin directory.
            logger.Debug("GetBootPath - entry: input = " + baseLocation);
            Uri result = null;

            if ( baseLocation != null)
            {
                result = new Uri(baseLocation);

                if ( parameters.Debug)
                {
                    logger.Debug("GetBootPath: Boot URI = " + result.AbsoluteUri);
                }

                return new Uri[] { result };
            }

            Uri[] urls = null;
            result = new Uri(rootLocation);

            String path = result.LocalPath;

            String url = SearchForBoot(path);

            result = new Uri(url);

            urls = GetDevPath(result);

            if ( parameters.Debug)
            {
                logger.Debug("GetBootPath: Boot URI = ");
                for ( int i = 0; i < urls.Length; ++i)
                {
                    logger.Debug("GetBootPath:     " + urls[i].AbsoluteUri);
                }
            }

            return urls;
        }

        private String Resolve(String uriString)
        {
            logger.Debug("Resolve - entry: input = " + uriString);
            if ( uriString.StartsWith(PLATFORM_URI))
            {
                String platformUri = RootUri.AbsoluteUri;

                if ( ! (platformUri.EndsWith("/")))
                {
                    platformUri += "/";
                }

                String sub = uriString.Substring(PLATFORM_URI.Length);

                logger.Debug("Resolve: result = " + platformUri + sub);

                return platformUri + sub;
            }
            else
            {
                logger.Debug("Resolve: result = " + uriString);
                return uriString;
            }
        }

        /**
         * Compare version.
         * 
         * @param left Object[]
         * @param right Object[]
         * @return returns 0, >0 or <0 if left == right, left > right or left < right
         */

        private int CompareVersion(Object[] left, Object[] right)
        {
            // Compares the first three elements numerically in order and the qualifier ordinally;
            // both arrays must have the four-element shape built by GetVersionElements.
            logger.Debug("CompareVersion - entry");
            int result;

            result = ((int) left[0]).CompareTo((int) right[0]);

            if ( result != 0)
            {
                return result;
            }

            result = ((int) left[1]).CompareTo((int) right[1]);

            if ( result != 0)
            {
                return result;
            }

            result = ((int) left[2]).CompareTo((int) right[2]);

            if ( result != 0)
            {
                return result;
            }

            return String.CompareOrdinal((string) left[3], (string) right[3]);
        }

        private Object[] GetVersionElements(String version)
        {
            // Parses up to three dotted numbers and a fourth text part. "1.2.3.beta" gives
            // {1,2,3,"beta"}, and "1.2.3.a.b" gives {1,2,3,"a"}. A non-numeric part among the
            // first three stops parsing with the defaults left, e.g. "1.x.3" gives {1,0,0,""}, and
            // "" gives {0,0,0,""}.
            logger.Debug("GetVersionElements - entry: input = " + version);
            Object[] result = { 0, 0, 0, String.Empty };

            String[] elements = version.Split(".".ToCharArray());

            int index = 0;

            int element = 0;

            while ( ( ( element < elements.Length) && (index < 4)))
            {
                string part = elements[element++];

                if ( index < 3)
                {
                    try
                    {
                        result[index++] = int.Parse(part);
                    }
                    catch
                    {
                        break;
                    }
                }
                else
                {
                    result[index++] = part;
                }
            }

            return result;
        }

        /**
        * Logs the given object.
        *
        * @param obj object; <tt>null</tt> is ignored
        */

        private static void Log(Object obj)
        {
            // Serialized on the Launcher type. It opens the Log file, writes the session header on
            // first use and the entry, then closes the file. When any step throws, the entry goes
            // to the standard error stream instead. logStream is cleared in every case.
            logger.Debug("Log - entry");
            lock ( typeof(Launcher)) {

            if ( obj == null)
            {
                return;
            }

            try
            {
                OpenLogFile();

                try
                {
                    if ( newSession)
                    {
                        logStream.Write("!SESSION");
                        logStream.Write(' ');

                        // Pads with dashes from the length of "!SESSION" up to 78, i.e. 70 dashes
                        // after the marker and a space.
                        for ( int i = "!SESSION".Length; i < 78; i++)
                        {
                            logStream.Write('-');
                        }

                        logStream.WriteLine();

                        newSession = false;
                    }

                    Write(obj);
                }
                finally
                {
                    if ( logFile != null)
                    {
                        CloseLogFile();
                    }
                    else
                    {
                        if ( logStream != null)
                        {
                            logStream.Flush();
                        }
                    }
                }
            }
            catch ( Exception e)
            {
                logger.Error("Log - An exception occurred while writing to the platform log", e);

                logger.Error("Log - Logging to the console instead.");

                try
                {
                    // Fallback path: the writer wraps the process's standard error stream and is
                    // only flushed here.
                    logStream = LogForStream(Console.OpenStandardError());

                    Write(obj);

                    logStream.Flush();
                }
                catch ( Exception e2)
                {
                    logger.Error("Log - An exception occurred while logging to the console", e2);
                }
            }
            finally
            {
                logStream = null;

            }
            }
        }

        /**
         * Writes the given object. This is the unsynchronized version of #log,
         * for internal use.
         * @param obj object; <tt>null</tt> is ignored
         */

        private static void Write(Object obj)
        {
            // Needs logStream opened by the caller. An exception is written as "!STACK" followed
            // by its message and stack trace and those of each inner exception in turn. Any other
            // object becomes an "!ENTRY" header with a fixed plug-in name, two fixed numbers and a
            // timestamp, then a "!MESSAGE" line with its string form.
            logger.Debug("Write - entry");
            if ( obj == null)
            {
                return;
            }

            if ( obj is Exception)
            {
                logStream.Write("!STACK");
                logStream.WriteLine();
                logStream.Write(((Exception) obj).Message);
                logStream.WriteLine();
                logStream.Write(((Exception) obj).StackTrace);

                Exception t = ((Exception) obj).InnerException;

                while ( t != null)
                {
                    logStream.WriteLine();
                    logStream.Write(t.Message);
                    logStream.WriteLine();
                    logStream.Write(t.StackTrace);

                    t = t.InnerException;
                }
            }
            else
            {
                // Write the log entry header
                logStream.Write("!ENTRY");

                logStream.Write(' ');
                logStream.Write("Core.Launcher"); //$NON-NLS-1$
                logStream.Write(' ');
                logStream.Write(Convert.ToString(4));

                logStream.Write(' ');
                logStream.Write(Convert.ToString(0));

                logStream.Write(' ');

                try
                {
                    // The timestamp is month abbreviation, day, year and 24-hour time with
                    // milliseconds; if formatting throws, only the current millisecond value is
                    // written.
                    logStream.Write(DateTime.Now.ToString("MMM dd, yyyy HH:mm:ss.fff"));
                }
                catch
                {
                    logStream.Write(DateTime.Now.Millisecond.ToString());
                }

                logStream.WriteLine();

                logStream.Write("!MESSAGE");
                logStream.Write(' ');

                logStream.Write(Convert.ToString(obj));
            }

            logStream.WriteLine();
        }

        /**
        * Opens the log file. Creates it if it does not exist.
        */

        private static void OpenLogFile()
        {
            // Opens the log for appending with UTF-8 encoding, computing its location on first
            // use. On failure logFile is cleared so a later call recomputes it, and the exception
            // is rethrown for Log's fallback.
            logger.Debug("OpenLogFile - entry");
            if ( logFile == null)
            {
                ComputeLogFileLocation();
            }

            try
            {
                logStream = new StreamWriter(logFile.FullName, true, Encoding.UTF8);
            }
            catch ( Exception e)
            {
                logger.Error("OpenLogFile", e);

                logFile = null;
                // toss it for now, let outer return handle it
                throw e;
            }
        }

        /**
         * Returns a writer on the given stream using UTF-8. Returns a
         * writer on the default encoding if UTF-8 fails.
         */

        private static StreamWriter LogForStream(Stream output)
        {
            // Wraps the given stream in a UTF-8 writer; if that throws IOException, a writer with
            // the default encoding is used.
            logger.Debug("LogForStream - entry");
            try
            {
                return new StreamWriter(output, Encoding.UTF8);
            }
            catch ( IOException e)
            {
                // this shouldn't happen since UTF-8 is a mandatory encoding
                logger.Debug("LogForStream", e);

                return new StreamWriter(output);
            }
        }

        /// <summary>
        /// logStream is cleared even when Flush or Close throws, so Log never reuses a broken
        /// writer.
        /// </summary>
        private static void CloseLogFile()
        {
            logger.Debug("CloseLogFile - entry");
            try
            {
                if ( logStream != null)
                {
                    logStream.Flush();
                    logStream.Close();
                }
            }
            finally
            {
                logStream = null;
            }
        }

        /// <summary>
        /// Computed once, as the file "Log" in the same MetaData directory as the lock file,
        /// creating that directory when missing.
        /// </summary>
        private static void ComputeLogFileLocation()
        {
            logger.Debug("ComputeLogFileLocation - entry");
            if ( logFile != null)
            {
                return;
            }

            DirectoryInfo directory = ComputeMetadataLocation();

            logFile = new FileInfo(Path.Combine(directory.FullName, "Log"));

            if ( ! directory.Exists)
            {
                directory.Create();
            }
        }

        /// <summary>
        /// Callback given to the boot loader; its Run closes the owning launcher's splash, and
        /// repeated calls are ignored by TakeDownSplash.
        /// </summary>
        internal class EndSplashExecutable : Java.Lang.IExecutable
        {
            private Launcher enclosingInstance;

            public EndSplashExecutable(Launcher enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public virtual void Run()
            {
                enclosingInstance.TakeDownSplash();
            }
        }
    }
}
