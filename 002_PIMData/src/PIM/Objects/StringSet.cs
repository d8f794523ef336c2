using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Klammert die <see cref="PIMString"/>s eines Textes in allen Sprachen.</summary>
    [TableName("StringSet")]
    public class StringSet : IDObject
    {
    }
}
