// Namespaces that the master-data list files import although nothing of them is used (empty namespaces of this compilation):
// the maker's de.BrileTia.UI.AppHandling,
// .Toolkit.Controls.DataGrids, de.BrileTia.MySql.SQL.Builder.Extensions and MahApps.Metro.Controls.Dialogs (stand-ins).
namespace de.BrileTia.UI.Toolkit.Controls.DataGrids
{
}

namespace de.BrileTia.MySql.SQL.Builder.Extensions
{
}

namespace MahApps.Metro.Controls.Dialogs
{
}

namespace de.BrileTia.UI.AppHandling
{
}
