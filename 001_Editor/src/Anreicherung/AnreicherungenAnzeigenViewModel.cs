/*
 * Holds a single child view model, MissingGTINs, which is created on the first read and reused
 * afterwards. The property has no setter, so the instance never changes after creation and no
 * change notification is raised for it.
 */
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.Objects;
using de.BrileTia.Core;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Core.UI;
using de.BrileTia.Core.Objects;
using de.BrileTia.Core.Logging;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.UI.Dialogs;
using de.BrileTia.UI.Dialogs.ImportExport;
using de.BrileTia.Data.SQL.Controller;
using de.BrileTia.Core.Resource;
using System.Windows;
using de.BrileTia.PIM.Objects;
using System.Windows.Controls;
using MySqlConnector;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.Data.SQL.Controller.JsonSerializer.Internal;

namespace de.BrileTia.PIM.Editor
{
    class AnreicherungenAnzeigenViewModel : NotifyBase
    {
        AnreicherungenAnzeigenMissingGTINsViewModel _MissingGTINs;
        public AnreicherungenAnzeigenMissingGTINsViewModel MissingGTINs
        {
            get
            {
                if (_MissingGTINs == null) _MissingGTINs = new AnreicherungenAnzeigenMissingGTINsViewModel();
                return _MissingGTINs;
            }
        }
    }
}
