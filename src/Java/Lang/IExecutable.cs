using System;

namespace Java.Lang
{
    /** A piece of work that another part of the platform runs when it is ready. */
    public interface IExecutable
    {
        void Run();
    }
}
