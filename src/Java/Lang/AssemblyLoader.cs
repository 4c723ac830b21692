using System;
using System.Reflection;

namespace Java.Lang
{
    /** Finds types in the assemblies of a search path, taken in order. */
    public class AssemblyLoader
    {
        private Uri[] path;

        public AssemblyLoader(Uri[] path)
        {
            this.path = path;
        }

        /**
         * Returns the first type of the given full name in the assemblies of the path.
         * Throws a TypeLoadException when none holds it.
         */
        public Type SearchType(String name)
        {
            foreach ( Uri entry in path)
            {
                Type type = Assembly.LoadFrom(entry.LocalPath).GetType(name);

                if ( type != null)
                {
                    return type;
                }
            }

            throw new TypeLoadException("Could not find " + name + " in the boot path.");
        }
    }
}
