/*
 * Gives a type's name with every "Base" and "Server" removed, e.g. "PictureServerBase" becomes
 * "Picture".
 */
using System;

namespace de.BrileTia.PIM.Tools
{
    internal static class TypeHelper
    {
        #region Methods

        public static string GetCleanPimName(this Type t) => t.Name.Replace("Base", "").Replace("Server", "");

        #endregion Methods
    }
}
