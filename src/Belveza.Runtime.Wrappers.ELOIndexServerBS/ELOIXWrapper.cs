using System;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS
{
    /// <summary>
    /// Values shared by the ELO wrappers.
    /// </summary>
    public static class ELOIXWrapper
    {
        /// <summary>Separator of the parts of a repository path.</summary>
        public const string ELODelimiter = "¶";

        public static string GetISODate(DateTime date)
        {
            return ELOTools.GetISODate(date);
        }
    }

    /// <summary>
    /// GUIDs of the system masks that are seeded only on request (see SeedBehaviour).
    /// </summary>
    public static class ELOIXGlobals
    {
        public const string EmailMaskId = "(E10E1000-E100-E100-E100-E10E10E10E32)";
        public const string UserMaskId = "(E10E1000-E100-E100-E100-E10E10E10E35)";
    }
}
