/*
 * Describes one picture of a variation as the REST interface delivers it, and every setter raises
 * PropertyChanged. FileName, Index, IstHauptbild and Type carry Mappable, while Size has no
 * mapping attribute and so stays out of the mapper. FileName is further marked with a CArrayLength
 * of 256.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects.Rest
{
    /// <summary>Ein Bild einer Variation mit seinen Angaben (<c>api/v1/pictures/detailed</c>).</summary>
    public class DetailedPicture : MappableNotifyBase
    {
        private string _FileName;
        private int _Index;
        private bool _IstHauptbild;
        private ImageSize _Size;
        private ImageType? _Type;

        /// <summary>Der Dateiname, mit dem das Bild abgerufen wird (<c>api/v1/picture?file=</c>).</summary>
        [Mappable]
        [CArrayLength(256)]
        public string FileName
        {
            get { return _FileName; }
            set
            {
                _FileName = value;
                RaisePropertyChanged(nameof(FileName));
            }
        }

        [Mappable]
        public int Index
        {
            get { return _Index; }
            set
            {
                _Index = value;
                RaisePropertyChanged(nameof(Index));
            }
        }

        [Mappable]
        public bool IstHauptbild
        {
            get { return _IstHauptbild; }
            set
            {
                _IstHauptbild = value;
                RaisePropertyChanged(nameof(IstHauptbild));
            }
        }

        /// <summary>Die Größe, in der das Bild ausgeliefert wird.</summary>
        public ImageSize Size
        {
            get { return _Size; }
            set
            {
                _Size = value;
                RaisePropertyChanged(nameof(Size));
            }
        }

        /// <summary>
        /// The type is nullable, so a picture without a known type stays null rather than taking
        /// the enum's zero value.
        /// </summary>
        [Mappable]
        public ImageType? Type
        {
            get { return _Type; }
            set
            {
                _Type = value;
                RaisePropertyChanged(nameof(Type));
            }
        }
    }
}
