/*
 * Adds LandBezeichnung to the PIMString row. Unlike the base class's columns, it is marked with
 * the FromSQL mapping direction.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    public class PIMString : PIMStringBase
    {
        private string _LandBezeichnung;

        [Mappable(Direction = MapDirection.FromSQL)]
        public string LandBezeichnung
        {
            get { return _LandBezeichnung; }
            set
            {
                _LandBezeichnung = value;
                RaisePropertyChanged(nameof(LandBezeichnung));
            }
        }
    }
}
