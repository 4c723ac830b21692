using System;
using System.IO;
using System.Text;

namespace Launcher
{
    /**
     * Console writer that appends everything written to a file, at once, and passes it on to
     * the writer it was given.
     */
    public class Writer : TextWriter
    {
        private String path;
        private TextWriter echo;

        public Writer(String path, bool append, TextWriter echo)
        {
            this.path = path;
            this.echo = echo;

            if ( ! append)
            {
                File.Delete(path);
            }
        }

        public override Encoding Encoding
        {
            get { return echo.Encoding; }
        }

        public override void Write(String value)
        {
            File.AppendAllText(path, value);
            echo.Write(value);
        }

        public override void Write(char value)
        {
            Write(value.ToString());
        }

        public override void Write(char[] buffer, int index, int count)
        {
            Write(new String(buffer, index, count));
        }
    }
}
