/*
 * Maps one row of the AnreicherungConfig table, the settings a user keeps for an enrichment run.
 * Each Mappable property is one column. Each setter stores the value and raises change
 * notification under its own name. UserID is declared as a relation to User.ID. GenerateToken
 * builds a value for Token, and nothing in the class checks it against existing rows.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Eine Anreicherungskonfiguration eines Benutzers (PIMtools command=AnreicherungV2 token=...): Eingabe, Ausgabe und Zugänge.</summary>
    [TableName("AnreicherungConfig")]
    public class AnreicherungConfig : IDObject
    {
        private string _Beschreibung;
        private string _FileName;
        private long? _ImageEndpointID;
        private string _ImageFileNameFormat;
        private string _InputFormat;
        private bool _InputHasHeader;
        private bool _InputIsEnriched;
        private long? _OutputEndpointID;
        private OutputFileFormat _OutputFormat;
        private bool _OutputRemoveDuplicates;
        private bool _OutputRemoveWithoutPicture;
        private string _Token;
        private long _UserID;

        /// <summary>
        /// Owner of the configuration; the Relation attribute ties it to User.ID.
        /// </summary>
        [Mappable]
        [Relation(typeof(User), nameof(User.ID))]
        public long UserID
        {
            get { return _UserID; }
            set
            {
                _UserID = value;
                RaisePropertyChanged(nameof(UserID));
            }
        }

        /// <summary>
        /// Token, Beschreibung and FileName are virtual, unlike the other columns, so a subclass
        /// may override them.
        /// </summary>
        [Mappable]
        public virtual string Token
        {
            get { return _Token; }
            set
            {
                _Token = value;
                RaisePropertyChanged(nameof(Token));
            }
        }

        [Mappable]
        public virtual string Beschreibung
        {
            get { return _Beschreibung; }
            set
            {
                _Beschreibung = value;
                RaisePropertyChanged(nameof(Beschreibung));
            }
        }

        [Mappable]
        public virtual string FileName
        {
            get { return _FileName; }
            set
            {
                _FileName = value;
                RaisePropertyChanged(nameof(FileName));
            }
        }

        /// <summary>
        /// Stored as free text; nothing here checks it against a list of known formats.
        /// </summary>
        [Mappable]
        public string InputFormat
        {
            get { return _InputFormat; }
            set
            {
                _InputFormat = value;
                RaisePropertyChanged(nameof(InputFormat));
            }
        }

        /// <summary>
        /// The two input flags default to false until set.
        /// </summary>
        [Mappable]
        public bool InputHasHeader
        {
            get { return _InputHasHeader; }
            set
            {
                _InputHasHeader = value;
                RaisePropertyChanged(nameof(InputHasHeader));
            }
        }

        [Mappable]
        public bool InputIsEnriched
        {
            get { return _InputIsEnriched; }
            set
            {
                _InputIsEnriched = value;
                RaisePropertyChanged(nameof(InputIsEnriched));
            }
        }

        [Mappable]
        public string ImageFileNameFormat
        {
            get { return _ImageFileNameFormat; }
            set
            {
                _ImageFileNameFormat = value;
                RaisePropertyChanged(nameof(ImageFileNameFormat));
            }
        }

        /// <summary>
        /// The enum value is mapped like the other columns; the OutputFileFormat members are not
        /// shown here.
        /// </summary>
        [Mappable]
        public OutputFileFormat OutputFormat
        {
            get { return _OutputFormat; }
            set
            {
                _OutputFormat = value;
                RaisePropertyChanged(nameof(OutputFormat));
            }
        }

        /// <summary>
        /// The two output flags default to false until set.
        /// </summary>
        [Mappable]
        public bool OutputRemoveDuplicates
        {
            get { return _OutputRemoveDuplicates; }
            set
            {
                _OutputRemoveDuplicates = value;
                RaisePropertyChanged(nameof(OutputRemoveDuplicates));
            }
        }

        [Mappable]
        public bool OutputRemoveWithoutPicture
        {
            get { return _OutputRemoveWithoutPicture; }
            set
            {
                _OutputRemoveWithoutPicture = value;
                RaisePropertyChanged(nameof(OutputRemoveWithoutPicture));
            }
        }

        /// <summary>
        /// Nullable, so a configuration can exist with no image endpoint id and no output endpoint
        /// id; unlike UserID, they carry no Relation attribute.
        /// </summary>
        [Mappable]
        public long? ImageEndpointID
        {
            get { return _ImageEndpointID; }
            set
            {
                _ImageEndpointID = value;
                RaisePropertyChanged(nameof(ImageEndpointID));
            }
        }

        [Mappable]
        public long? OutputEndpointID
        {
            get { return _OutputEndpointID; }
            set
            {
                _OutputEndpointID = value;
                RaisePropertyChanged(nameof(OutputEndpointID));
            }
        }

        /// <summary>Ein neuer, eindeutiger Token für eine Konfiguration des Benutzers.</summary>
        public static string GenerateToken(string username)
        {
            // For example, "user1" gives "user1-" followed by 32 hex digits, because the "N"
            // format drops the GUID hyphens. Uniqueness comes from the GUID, not from the name. A
            // null username yields just "-" and the digits.
            return username + "-" + Guid.NewGuid().ToString("N");
        }
    }
}
