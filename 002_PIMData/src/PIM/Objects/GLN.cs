/*
 * Maps one row of the GLN table, keyed by the GLN number itself instead of a generated ID, with an
 * optional LieferantID and VerkauferID link and a LabelName of at most 255 characters.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Eine GLN (Global Location Number) eines Lieferanten oder Verkäufers.</summary>
    [TableName("GLN")]
    public class GLN : IDObject
    {
        private string _LabelName;
        private long? _LieferantID;
        private long? _VerkauferID;

        /// <summary>Die GLN-Nummer ist der Schlüssel der Zeile.</summary>
        [Mappable]
        [PrimaryKey(Generated = false)]
        public override long ID
        {
            // Overridden only to carry the non-generated key attributes; get and set pass straight
            // to IDObject.ID, so equality and hashing work on the GLN number.
            get { return base.ID; }
            set { base.ID = value; }
        }

        /// <summary>Die GLN-Nummer, wie die GLN-Importe sie nennen (= ID).</summary>
        public long GLNNummer
        {
            // GLNNummer carries no mapping attribute and simply reads and writes ID; a set raises
            // the change notice for ID only, not for GLNNummer.
            get { return ID; }
            set { ID = value; }
        }

        [Mappable(MaxStringLength = 255)]
        public string LabelName
        {
            get { return _LabelName; }
            set
            {
                _LabelName = value;
                RaisePropertyChanged(nameof(LabelName));
            }
        }

        /// <summary>
        /// Nullable, so a GLN can belong to a Lieferant, a Verkaufer, both or neither.
        /// </summary>
        [Mappable]
        [Relation(typeof(LieferantBase), nameof(ID))]
        public long? LieferantID
        {
            get { return _LieferantID; }
            set
            {
                _LieferantID = value;
                RaisePropertyChanged(nameof(LieferantID));
            }
        }

        [Mappable]
        [Relation(typeof(Verkaufer), nameof(ID))]
        public long? VerkauferID
        {
            get { return _VerkauferID; }
            set
            {
                _VerkauferID = value;
                RaisePropertyChanged(nameof(VerkauferID));
            }
        }
    }
}
