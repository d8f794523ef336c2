/*
 * Adds the raw semicolon-separated data line, Daten, to the grouped record; DataFieldViewModel
 * splits it into fields using the inherited Format.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.PIM.Objects.Anreicherung;

namespace de.BrileTia.PIM.Editor.Anreicherung.MissingGTINs
{
    public class FehlendeGTINDatenGroup : FehlendeGTINGroup
    {
        private string _Daten;


        [Mappable]
        public string Daten
        {
            get => _Daten;
            set
            {
                _Daten = value;
                RaisePropertyChanged(nameof(Daten));
            }
        }
    }
}
