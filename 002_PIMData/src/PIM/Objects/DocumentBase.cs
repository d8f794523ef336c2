/*
 * Maps a row of table Document on a MappableNotifyBase, with its own int primary key rather than
 * an IDObject base. It holds a label, the file content as a Stream, the document type, extension,
 * size and supplier. Each setter stores its value and raises a change notice.
 */
using System.IO;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Ein Dokument eines Lieferanten (Datei in der Datenbank); <see cref="DataSteam"/> wird nur geschrieben, gelesen wird es einzeln.</summary>
    [TableName("Document")]
    public class DocumentBase : MappableNotifyBase
    {
        private string _Bezeichnung;
        /// <summary>
        /// Only the reference is kept. Nothing here opens, rewinds or disposes the stream, so
        /// whoever assigns it keeps ownership.
        /// </summary>
        private Stream _DataSteam;
        private long? _DokumentType;
        private string _FileExtension;
        private int _FileSize;
        /// <summary>
        /// The key is an int here, while the references in this class and in the other mapped types
        /// are long.
        /// </summary>
        private int _ID;
        private long _Lieferant;

        [Mappable]
        [PrimaryKey]
        public int ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                RaisePropertyChanged(nameof(ID));
            }
        }

        [Mappable]
        public string Bezeichnung
        {
            get { return _Bezeichnung; }
            set
            {
                _Bezeichnung = value;
                RaisePropertyChanged(nameof(Bezeichnung));
            }
        }

        [Mappable(Direction = MapDirection.Write)]
        public Stream DataSteam
        {
            get { return _DataSteam; }
            set
            {
                _DataSteam = value;
                RaisePropertyChanged(nameof(DataSteam));
            }
        }

        /// <summary>
        /// Null means no document type; otherwise the value is a DocumentType.ID.
        /// </summary>
        [Mappable]
        [Relation(typeof(DocumentType), nameof(DocumentType.ID))]
        public long? DokumentType
        {
            get { return _DokumentType; }
            set
            {
                _DokumentType = value;
                RaisePropertyChanged(nameof(DokumentType));
            }
        }

        [Mappable]
        public string FileExtension
        {
            get { return _FileExtension; }
            set
            {
                _FileExtension = value;
                RaisePropertyChanged(nameof(FileExtension));
            }
        }

        /// <summary>
        /// FileSize is an int, so it cannot go beyond int.MaxValue.
        /// </summary>
        [Mappable]
        public int FileSize
        {
            get { return _FileSize; }
            set
            {
                _FileSize = value;
                RaisePropertyChanged(nameof(FileSize));
            }
        }

        /// <summary>
        /// A plain long reference to LieferantBase.ID; it is 0 until assigned.
        /// </summary>
        [Mappable]
        [Relation(typeof(LieferantBase), nameof(LieferantBase.ID))]
        public long Lieferant
        {
            get { return _Lieferant; }
            set
            {
                _Lieferant = value;
                RaisePropertyChanged(nameof(Lieferant));
            }
        }
    }
}
