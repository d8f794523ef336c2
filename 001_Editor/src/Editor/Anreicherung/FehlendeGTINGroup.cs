/*
 * Extends the missing-GTIN record with columns filled by query mapping: an occurrence count, the
 * format name and a flag for an existing variation with that GTIN. Each setter raises
 * PropertyChanged so bound views refresh.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.PIM.Objects.Anreicherung;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    public class FehlendeGTINGroup : AnreicherungFehlendeGTIN
    {
        private int _Count;
        private string _Format;
        private bool _VarationWithGTINExists;


        /// <summary>
        /// DataGroupViewModel fills this through the mapped field, counting Daten per group.
        /// </summary>
        [Mappable]
        public int Count
        {
            get => _Count;
            set
            {
                _Count = value;
                RaisePropertyChanged(nameof(Count));
            }
        }

        [Mappable]
        public string Format
        {
            get => _Format;
            set
            {
                _Format = value;
                RaisePropertyChanged(nameof(Format));
            }
        }

        [Mappable]
        public bool VariationWithGTINExists
        {
            get => _VarationWithGTINExists;
            set
            {
                _VarationWithGTINExists = value;
                RaisePropertyChanged(nameof(VariationWithGTINExists));
            }
        }
    }
}
