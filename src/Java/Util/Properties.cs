using System;
using System.Collections.Generic;
using System.IO;

namespace Java.Util
{
    /** Key/value settings read from "key=value" or "key:value" lines. */
    public class Properties
    {
        private Dictionary<String, String> values = new Dictionary<String, String>();

        /**
         * Reads the lines of the stream; blank lines and lines starting with "#" or "!" are
         * skipped, and a line without "=" or ":" is a key with an empty value.
         */
        public void Load(Stream input)
        {
            StreamReader reader = new StreamReader(input);
            String line;

            while ( (line = reader.ReadLine()) != null)
            {
                line = line.Trim();

                if ( line.Length == 0 || line.StartsWith("#") || line.StartsWith("!"))
                {
                    continue;
                }

                int separator = line.IndexOfAny(new char[] { '=', ':' });

                if ( separator == -1)
                {
                    values[line] = String.Empty;
                }
                else
                {
                    values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }

        /** Returns the value of the key, or null when it is not set. */
        public String GetProperty(String key)
        {
            String value;

            return values.TryGetValue(key, out value) ? value : null;
        }
    }
}
