/*
 * Gives tools their default settings and adds extension helpers that derive a tool's requirements
 * and stamp or filter data with the logged-in user. A tool counts as obsolete when it names a
 * replacement. Any tool that needs a login is also treated as needing database access, so
 * PrepareAndExecuteTool connects the database before logging in.
 */
using System;
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using UserHelper = de.BrileTia.PIM.Data.UserHelper;

namespace de.BrileTia.PIM.Tools
{
    public abstract class ToolBase : ITool
    {
        public abstract string Name { get; }
        public abstract bool Execute(bool isCommandLineStart, string[] args);
        public virtual string Info => ShortInfo;
        public virtual bool IsObsolete => ReplacedBy != null;
        public virtual UserRole MinUserRole => UserRole.Normal;
        public virtual Type ReplacedBy => null;
        public virtual bool RequiresDBConnection => false;
        public virtual bool RequiresUser => false;
        public virtual string ShortInfo => null;
        public virtual UserAccessFlags? UserAccess => null;
    }
    static class ToolHelper
    {
        public static bool RequiersDBAccess(this ITool tool) => tool.RequiresDBConnection || tool.RequiresLogin() ;
        /// <summary>
        /// A login is needed when the tool asks for a user, demands a role other than Normal, or
        /// sets access flags; the ToolBase defaults require none of these.
        /// </summary>
        public static bool RequiresLogin(this ITool tool) => tool.RequiresUser || tool.MinUserRole != UserRole.Normal || tool.UserAccess != null;
        public static string ToYesOrNo(this bool b) => b ? "Ja" : "Nein";
        public static void SetAddedInfo(this IAddedInfo iaci) => iaci.SetAddedInfo(PimTools.CurrentUser);
        public static void SetChangedInfo(this IChangedInfo iaci) => iaci.SetChangedInfo(PimTools.CurrentUser);

        /// <summary>
        /// Needs a prior login, since CurrentUser is dereferenced here.
        /// </summary>
        public static SelectBuilder AddSupplierLimit<T>(this SelectBuilder sb, string supplierIDPropertyName) where T : Core.Mapper.MappableObject
        {
            return UserHelper.AddSupplierLimit<T>(sb,
                supplierIDPropertyName,
                PimTools.CurrentUserSupplierAccessLimit,
                PimTools.CurrentUser.LimitSupplierAccess);
        }

    }
}
