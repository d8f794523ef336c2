using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Eine GLN (Global Location Number) eines Lieferanten oder Verkäufers.</summary>
    [TableName("GLN")]
    public class GLN : IDObject
    {
        private long _GLNNummer;
        private string _LabelName;
        private long? _LieferantID;
        private long? _VerkauferID;

        [Mappable]
        public long GLNNummer
        {
            get { return _GLNNummer; }
            set
            {
                _GLNNummer = value;
                RaisePropertyChanged(nameof(GLNNummer));
            }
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
