/*
 * Compares strings ordinally, ignoring case; two nulls are equal, but null and any text are not.
 */
using System;

namespace Java.Support
{
    public class Support
    {
        /** Compares two strings, ignoring case. */
        public static bool CaselessStringEquals(String left, String right)
        {
            return String.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }
    }
}
