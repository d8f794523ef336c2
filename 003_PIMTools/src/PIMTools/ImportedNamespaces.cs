// Namespaces that tool files import (using) but of which PIMtools uses no member: declared so the usings resolve.
namespace de.BrileTia.Data.Extensions { }
namespace de.BrileTia.PIM.Data.Extensions { }
namespace de.BrileTia.PIM.Logic.Extensions { }
namespace de.BrileTia.PIM.Logic.Filter { }
namespace de.BrileTia.Core.DesignPatterns { }
namespace MahApps.Metro.Controls { }
