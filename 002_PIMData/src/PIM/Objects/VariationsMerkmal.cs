/*
 * Maps VariationsMerkmal rows. The ForeignKey override only adds PrimaryKey and a Relation to the
 * variation's ID, and it keeps the value stored in HasMerkmalBase.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Ein Merkmal einer Artikelvariation.</summary>
    [TableName("VariationsMerkmal")]
    public class VariationsMerkmal : HasMerkmalBase
    {
        [Mappable]
        [PrimaryKey]
        [Relation(typeof(ArtikelVariationBase), nameof(ArtikelVariationBase.ID))]
        public override long ForeignKey
        {
            get { return base.ForeignKey; }
            set { base.ForeignKey = value; }
        }
    }
}
