/*
 * Per-T cache of reflected clone methods; CloneCommon fills CloneFunc on first use.
 */
using System.Reflection;

namespace fastoct
{
    internal static class COctCloner<T>
    {
        internal static MethodInfo CloneFunc;
        internal static MethodInfo CloneToFunc;

        static COctCloner()
        {
        }
    }
}
