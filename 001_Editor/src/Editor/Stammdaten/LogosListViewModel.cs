/*
 * Logo picture list for one Lieferant on the shared picture list view model. Its only own logic
 * builds the image URL: server URL, then the logo API path, then the picture's ID string.
 */
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System.Drawing.Imaging;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class LogosListViewModel : DBPictureEditListViewModel<LieferantenLogoPic, Lieferant>
    {
        public LogosListViewModel(Lieferant l) : base(l)
        {
        }
        protected override string GetURL(string pimServerURL, Container pic)
        {
            return pimServerURL + "/api/v1/Logo?file=" + pic.ImageIDString;
        }
    }
}
