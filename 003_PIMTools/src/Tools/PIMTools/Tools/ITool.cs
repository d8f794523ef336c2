using de.BrileTia.Core.Reflection;
using de.BrileTia.PIM.Objects;
using System;

namespace de.BrileTia.PIM.Tools
{
    public interface ITool
    {
        string Info { get; }
        bool IsObsolete { get; }
        UserRole MinUserRole { get; }
        string Name { get; }
        Type ReplacedBy { get; }
        bool RequiresDBConnection { get; }
        bool RequiresUser { get; }
        string ShortInfo { get; }
        UserAccessFlags? UserAccess { get; }

        /// <summary>
        /// Returns true on success; the tools shown return false when required input is missing or
        /// an upload fails.
        /// </summary>
        bool Execute(bool isCommandLineStart, string[] args);
    }
}
