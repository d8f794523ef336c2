/*
 * Adds to the missing-GTIN enrichment record a Daten text that is filled through the mapper and
 * raises a change notification each time it is set.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.PIM.Objects.Anreicherung;

namespace de.BrileTia.PIM.Editor.Objects
{
    public class EditorAnreicherungFehlendeGTIN : AnreicherungFehlendeGTIN
    {
        private string _Daten;

        [Mappable("Daten", Direction = MapDirection.RightObject)]
        public string Daten
        {
            get
            {
                return _Daten;
            }

            set
            {
                _Daten = value;
                RaisePropertyChanged("Daten");
            }
        }
    }
}
