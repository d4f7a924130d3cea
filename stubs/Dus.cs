//------------------------------------------------------------------
// Stand-in for the maker's diagnostics library Ixvera.Proglibs.Dus,
// which can't be had: only the members that Ixvera.IFace.Csi calls.
//------------------------------------------------------------------

namespace Ixvera.Proglibs.Dus
{
    using System;

    public static class Dus
    {
        /// <summary>
        /// Throws with the given message when the condition is false.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Fatal(message);
            }
        }

        /// <summary>
        /// Reports an error the caller can't go on from by throwing it.
        /// </summary>
        public static void Fatal(string message)
        {
            throw new InvalidOperationException(message);
        }
    }
}
