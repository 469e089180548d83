// Stand-in for the maker's assertion library Ixvera.Proglibs.Dus, which is not to be had: only
// the members that the interface library calls.
using System;

namespace Ixvera.Proglibs.Dus
{
    /// <summary>
    /// Assertions that end the current call: a failed Assert and every Fatal throw, with the
    /// message and, when given, the name of the component that raised it.
    /// </summary>
    public static class Dus
    {
        public static void Assert(bool condition, string message)
        {
            Assert(condition, message, null);
        }

        public static void Assert(bool condition, string message, string component)
        {
            if (!condition)
            {
                Fatal(message, component);
            }
        }

        public static void Fatal(string message)
        {
            Fatal(message, null);
        }

        public static void Fatal(string message, string component)
        {
            throw new InvalidOperationException(component == null ? message : component + ": " + message);
        }
    }
}
