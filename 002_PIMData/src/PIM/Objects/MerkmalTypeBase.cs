/*
 * Binds the table name MerkmalType to an IDObject type and adds no members of its own.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("MerkmalType")]
    public class MerkmalTypeBase : IDObject
    {
    }
}
