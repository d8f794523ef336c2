/*
 * An IDObject in the Verkaufer table that carries only a Bezeichnung, capped by MaxStringLength at
 * 255, and raises PropertyChanged when it is set.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("Verkaufer")]
    public class Verkaufer : IDObject
    {
        private string _Bezeichnung;

        [Mappable(MaxStringLength = 255)]
        public string Bezeichnung
        {
            get { return _Bezeichnung; }
            set
            {
                _Bezeichnung = value;
                RaisePropertyChanged(nameof(Bezeichnung));
            }
        }
    }
}
