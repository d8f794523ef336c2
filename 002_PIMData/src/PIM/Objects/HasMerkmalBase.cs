/*
 * Base for link rows that tie one Merkmal to one record: ForeignKey and MerkmalID together form
 * the key, so a pair appears once, and MerkmalID points at MerkmalBase.ID.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Die Zuordnung eines Merkmals zu einem Datensatz (ForeignKey: Artikel bzw. Variation).</summary>
    public abstract class HasMerkmalBase : MappableNotifyBase
    {
        private long _ForeignKey;
        private long _MerkmalID;

        /// <summary>
        /// Virtual and without a relation, so each subclass can override it to say which table the
        /// key points to.
        /// </summary>
        [Mappable]
        [PrimaryKey]
        public virtual long ForeignKey
        {
            get { return _ForeignKey; }
            set
            {
                _ForeignKey = value;
                RaisePropertyChanged(nameof(ForeignKey));
            }
        }

        [Mappable]
        [PrimaryKey]
        [Relation(typeof(MerkmalBase), nameof(MerkmalBase.ID))]
        public long MerkmalID
        {
            get { return _MerkmalID; }
            set
            {
                _MerkmalID = value;
                RaisePropertyChanged(nameof(MerkmalID));
            }
        }
    }
}
