/*
 * Validates an object's string lengths with MappableObject.ValidateStringLengths before building
 * its insert, and passes includepk through unchanged.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.Import
{
    internal static class MappableObjectExtension
    {
        public static InsertIntoBuilder ToVerifiedInsertBuilder(this MappableObject mo, bool includepk = false)
        {
            MappableObject.ValidateStringLengths(mo);

            return mo.ToInsertBuilder(includepk);
        }
    }
}
