/*
 * Overrides the inherited ForeignKey only to mark it as part of the primary key and as a reference
 * to ArtikelBase.ID; getter and setter just delegate.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Ein Merkmal eines Artikels.</summary>
    [TableName("ArtikelMerkmal")]
    public class ArtikelMerkmal : HasMerkmalBase
    {
        [Mappable]
        [PrimaryKey]
        [Relation(typeof(ArtikelBase), nameof(ArtikelBase.ID))]
        public override long ForeignKey
        {
            get { return base.ForeignKey; }
            set { base.ForeignKey = value; }
        }
    }
}
