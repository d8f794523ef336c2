using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Die Zeile der Eingabedatei zu fehlenden GTINs (einmal gespeichert, von <see cref="AnreicherungFehlendeGTIN.AnreicherungFehlendeGTINData"/> verwiesen).</summary>
    [TableName("AnreicherungFehlendeGTINDaten")]
    public class AnreicherungFehlendeGTINDaten : IDObject
    {
        private string _Daten;

        [Mappable]
        public string Daten
        {
            get { return _Daten; }
            set
            {
                _Daten = value;
                RaisePropertyChanged(nameof(Daten));
            }
        }
    }
}
