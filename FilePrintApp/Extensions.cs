/*
 * Tells whether a string equals any of the given strings under ordinal, case-insensitive
 * comparison; a null source always gives false.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace FilePrintApp
{
    public static class Extensions
    {
        public static bool IsInIgnoreCase(this string source, params string[] list)
        {
            if (source == null) return false;

            if (list.Where(i => string.Compare(i, source, StringComparison.OrdinalIgnoreCase) == 0).Count() == 0)
                return false;
            return true;
        }
    }
}
