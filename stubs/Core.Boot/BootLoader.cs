// Stand-in for the platform's boot loader: the platform is a host program and is not rebuilt.
// It prints and records what the launcher hands it, takes the splash down and returns an exit
// code, 0 unless a test queued another one.
using System;
using System.Collections.Generic;

namespace Core.Boot
{
    public class BootLoader
    {
        /** What one call to Run got. */
        public class Call
        {
            public String Application;
            public String[] Arguments;
        }

        /** Every call to Run, in order. */
        public static readonly List<Call> Calls = new List<Call>();

        private static readonly Queue<int> exitCodes = new Queue<int>();

        /** Makes the next call to Run return the given exit code. */
        public static void QueueExitCode(int exitCode)
        {
            exitCodes.Enqueue(exitCode);
        }

        public static Object Run(String application, Uri location, String pluginLocation, String[] args, Java.Lang.IExecutable endSplashHandler)
        {
            Console.WriteLine("Core.Boot stand-in: application " + application + ", arguments " + String.Join(" ", args));

            Call call = new Call();
            call.Application = application;
            call.Arguments = args;
            Calls.Add(call);

            endSplashHandler.Run();

            return exitCodes.Count > 0 ? exitCodes.Dequeue() : 0;
        }
    }
}
