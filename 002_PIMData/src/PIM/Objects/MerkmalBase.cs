/*
 * Maps the Merkmal table: an ID and stamps from IDAddedChangedObject, a byte array Data with a
 * CArrayLength of 256, an optional MerkmalDataType, the MerkmalTypeID and StringSetID values, a
 * non-localized name and the short code ShortCutIM32. IsEmpty is true when both ShortCutIM32 and
 * NonLocalizedName are null, empty or whitespace, and both setters raise its notice.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("Merkmal")]
    public class MerkmalBase : IDAddedChangedObject
    {
        private byte[] _Data;
        private MerkmalDataType? _DataType;
        private long _MerkmalTypeID;
        private string _NonLocalizedName;
        private string _ShortCutIM32;
        private long _StringSetID;

        [Mappable]
        [CArrayLength(256)]
        public byte[] Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
                RaisePropertyChanged(nameof(Data));
            }
        }

        /// <summary>
        /// Nullable, so an unset type stays null instead of taking the enum's 0 member.
        /// </summary>
        [Mappable]
        public MerkmalDataType? DataType
        {
            get { return _DataType; }
            set
            {
                _DataType = value;
                RaisePropertyChanged(nameof(DataType));
            }
        }

        /// <summary>Ein Merkmal ohne Kürzel und ohne Namen (z.B. ein nicht angegebenes Merkmal eines Imports).</summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(ShortCutIM32) && string.IsNullOrWhiteSpace(NonLocalizedName);

        /// <summary>
        /// Virtual so a subclass can override it, for example to attach other attributes, as GLN
        /// does with ID.
        /// </summary>
        [Mappable]
        [Relation(typeof(MerkmalTypeBase), nameof(ID))]
        public virtual long MerkmalTypeID
        {
            get { return _MerkmalTypeID; }
            set
            {
                _MerkmalTypeID = value;
                RaisePropertyChanged(nameof(MerkmalTypeID));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string NonLocalizedName
        {
            get { return _NonLocalizedName; }
            set
            {
                _NonLocalizedName = value;
                RaisePropertyChanged(nameof(NonLocalizedName));
                // IsEmpty depends on this value, so its notice is raised too; the ShortCutIM32
                // setter does the same.
                RaisePropertyChanged(nameof(IsEmpty));
            }
        }

        /// <summary>
        /// Limited to 32 characters; a value of only spaces still counts as blank for IsEmpty.
        /// </summary>
        [Mappable(MaxStringLength = 32)]
        public string ShortCutIM32
        {
            get { return _ShortCutIM32; }
            set
            {
                _ShortCutIM32 = value;
                RaisePropertyChanged(nameof(ShortCutIM32));
                RaisePropertyChanged(nameof(IsEmpty));
            }
        }

        [Mappable]
        public long StringSetID
        {
            get { return _StringSetID; }
            set
            {
                _StringSetID = value;
                RaisePropertyChanged(nameof(StringSetID));
            }
        }

        /// <summary>Die Spalten einzelner Eigenschaften (<c>Fields.ID.Name</c>).</summary>
        public static class Fields
        {
            /// <summary>
            /// Lookups go through GetMap&lt;MerkmalBase&gt;(); Merkmal.Fields hides this class and
            /// uses the Merkmal map instead.
            /// </summary>
            public static MappableFieldInfo Data => GetMap<MerkmalBase>().GetField(nameof(Data));
            public static MappableFieldInfo DataType => GetMap<MerkmalBase>().GetField(nameof(DataType));
            public static MappableFieldInfo ID => GetMap<MerkmalBase>().GetField(nameof(ID));
        }
    }
}
