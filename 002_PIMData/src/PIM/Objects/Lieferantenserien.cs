/*
 * Maps the Lieferantenserien link table, which has no ID of its own: each row pairs a
 * LieferantBase with a MerkmalBase, and both columns together form the key.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Eine Serie (Merkmal) eines Lieferanten.</summary>
    [TableName("Lieferantenserien")]
    public class Lieferantenserien : MappableNotifyBase
    {
        private long _LieferantID;
        private long _MerkmalID;

        /// <summary>
        /// Both properties are marked PrimaryKey, so a given Lieferant and Merkmal pair can be
        /// stored only once.
        /// </summary>
        [Mappable]
        [PrimaryKey]
        [Relation(typeof(LieferantBase), nameof(LieferantBase.ID))]
        public long LieferantID
        {
            get { return _LieferantID; }
            set
            {
                _LieferantID = value;
                RaisePropertyChanged(nameof(LieferantID));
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
