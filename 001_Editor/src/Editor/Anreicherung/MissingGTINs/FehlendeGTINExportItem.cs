/*
 * Extends the grouped data record with a mappable user name, so one query row can carry the user
 * name alongside the data line, format and count.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.PIM.Objects.Anreicherung;

namespace de.BrileTia.PIM.Editor.Anreicherung.MissingGTINs
{
    public class FehlendeGTINExportItem : FehlendeGTINDatenGroup
    {
        private string _UserName;

        [Mappable]
        public string UserName
        {
            get => _UserName;
            set
            {
                _UserName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }
    }
}
