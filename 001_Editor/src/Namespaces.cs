// Namespaces that Editor files import although nothing of them is used: the Editor's own RaumVerwaltung, and the maker's
// LSDOTNETCORE, de.BrileTia.Metro.Controls and de.BrileTia.UI.Controls (stand-ins: empty namespaces of this compilation).
namespace de.BrileTia.PIM.Editor.RaumVerwaltung
{
}

namespace LSDOTNETCORE
{
}

namespace de.BrileTia.Metro.Controls
{
}

namespace de.BrileTia.UI.Controls
{
}
