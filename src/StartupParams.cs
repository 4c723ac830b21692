/*
 * Holds the launcher's startup settings and stores them as "Name=value" text. SaveToFile and
 * LoadFromFile both enumerate the public properties by reflection and read or assign values
 * through the accessors, so the property names are the file keys. The string and array setters
 * ignore null or empty input, and LoadFromFile skips empty values, so a saved file can set
 * settings but never clear them.
 */
namespace Launcher {
    using System;
    using System.IO;
    using System.Reflection;
    using log4net;

    /// <summary>
    /// The fields are reached only through the properties below, because the reflection in
    /// SaveToFile and LoadFromFile sees public properties and not private fields.
    /// </summary>
    public class StartupParams {
        private bool debug;
        private String workspaceLocation;
        private String application;
        private String profile;
        private String configurationLocation;
        private String perspective;
        private String locale;
        private String pluginCustomization;
        private String debugOptions;
        private String keyRing;
        private String password;
        private bool inDevelopmentMode;
        private bool showLocation;
        private bool refresh;
        private bool noRegistryCache;
        private bool noLazyRegistryCacheLoading;
        private bool consoleLog;
        private String[] devClassPath;

        /// <summary>
        /// Writes every setting as a "Name=value" line; the development class path is joined
        /// with commas.
        /// </summary>
        public void SaveToFile(String filePath) {
            using (StreamWriter writer = new StreamWriter(filePath)) {
                // Properties are matched by name when loading, so the order reflection returns
                // them in does not matter.
                foreach (PropertyInfo property in GetType().GetProperties()) {
                    Object value = property.GetValue(this, null);
                    // For example, DevClassPath {"bin","lib"} is written as
                    // "DevClassPath=bin,lib". A null value concatenates as empty text, giving a
                    // bare "Name=" line.
                    if (value is String[])
                        value = String.Join(",", (String[]) value);
                    // Bools print as "True" or "False", which bool.Parse in LoadFromFile reads
                    // back.
                    writer.WriteLine(property.Name + "=" + value);
                }
            }
        }

        /// <summary>
        /// Reads the settings written by SaveToFile through the property setters; an absent or
        /// empty value leaves a setting as it is.
        /// </summary>
        public void LoadFromFile(String filePath) {
            Java.Util.Properties properties = new Java.Util.Properties();
            using (Stream input = new FileStream(filePath, FileMode.Open)) {
                // The stream is closed once the whole file has been parsed, before any property is
                // assigned.
                properties.Load(input);
            }
            foreach (PropertyInfo property in GetType().GetProperties()) {
                String value = properties.GetProperty(property.Name);
                // An empty value comes from a null saved by SaveToFile, so skipping it keeps that
                // setting null instead of setting it to an empty string.
                if (value == null || value.Length == 0)
                    continue;
                // bool.Parse ignores case. Any other text throws FormatException and ends the
                // load, leaving the properties assigned so far changed.
                if (property.PropertyType == typeof(bool))
                    property.SetValue(this, bool.Parse(value), null);
                else if (property.PropertyType == typeof(String[]))
                    property.SetValue(this, value.Split(','), null);
                else
                    property.SetValue(this, value, null);
            }
        }

        /// <summary>
        /// Like every string setter here, this ignores null or empty input, so a value already set
        /// cannot be reset to null through the property.
        /// </summary>
        public String KeyRing {
            get { return keyRing; }
            set { if (value != null && value != String.Empty) keyRing = value; }
        }
        public String Password {
            get { return password; }
            set { if (value != null && value != String.Empty) password = value; }
        }
        public String DebugOptions {
            get { return debugOptions; }
            set { if (value != null && value != String.Empty) debugOptions = value; }
        }
        public String PluginCustomization {
            get { return pluginCustomization; }
            set { if (value != null && value != String.Empty) pluginCustomization = value; }
        }
        /// <summary>
        /// Bool setters have no guard, so a loaded "False" does turn a flag off.
        /// </summary>
        public bool NoRegistryCache {
            get { return noRegistryCache; }
            set { noRegistryCache = value; }
        }
        public bool NoLazyRegistryCacheLoading {
            get { return noLazyRegistryCacheLoading; }
            set { noLazyRegistryCacheLoading = value; }
        }
        public String Locale {
            get { return locale; }
            set { if (value != null && value != String.Empty) locale = value; }
        }

        public String Perspective {
            get { return perspective; }
            set {
                if (value != null && value != String.Empty)
                    perspective = value;
            }
        }

        public String ConfigurationLocation {
            get { return configurationLocation; }
            set {
                if (value != null && value != String.Empty)
                    configurationLocation = value;
            }
        }
        public String Profile {
            get { return profile; }
            set {
                if (value != null && value != String.Empty)
                    profile = value;
            }
        }
        public String[] DevClassPath {
            get { return devClassPath; }
            // A null or zero-length array is ignored, so the class path can only be replaced with
            // at least one entry.
            set { if (value != null && value.Length > 0)
                    devClassPath = value;}
        }
        public String Application {
            get { return application; }
            set { if (value != null && value != String.Empty)
                    application = value;}
        }
        public bool Debug {
            get { return debug; }
            set { debug = value; }
        }
        public String WorkspaceLocation {
            get { return workspaceLocation; }
            set { if (value != null && value != String.Empty)
                    workspaceLocation = value; }
        }
        public bool InDevelopmentMode {
            get { return inDevelopmentMode; }
            set { inDevelopmentMode = value; }
        }
        public bool ShowLocation {
            get { return showLocation; }
            set { showLocation = value; }
        }
        public bool Refresh {
            get { return refresh; }
            set { refresh = value; }
        }
        public bool ConsoleLog {
            get { return consoleLog; }
            set { consoleLog = value; }
        }
    }
}
