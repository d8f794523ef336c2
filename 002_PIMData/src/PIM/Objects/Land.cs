/*
 * Maps the Land table: an ID from IDObject plus two code columns limited to 2 and 3 characters and
 * a Bezeichnung of up to 255, each setter raising its change notice.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("Land")]
    public class Land : IDObject
    {
        private string _Alpha2Code;
        private string _Alpha3Code;
        private string _Bezeichnung;

        /// <summary>
        /// The length limit matches the code size: 2 characters here, 3 for Alpha3Code.
        /// </summary>
        [Mappable(MaxStringLength = 2)]
        public string Alpha2Code
        {
            get { return _Alpha2Code; }
            set
            {
                _Alpha2Code = value;
                RaisePropertyChanged(nameof(Alpha2Code));
            }
        }

        [Mappable(MaxStringLength = 3)]
        public string Alpha3Code
        {
            get { return _Alpha3Code; }
            set
            {
                _Alpha3Code = value;
                RaisePropertyChanged(nameof(Alpha3Code));
            }
        }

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
