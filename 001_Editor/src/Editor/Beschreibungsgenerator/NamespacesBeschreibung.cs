// Namespaces that the description generator imports although nothing of them is used: the maker's
// de.BrileTia.UI.WPF and de.BrileTia.UI.WPF.Objects (stand-ins: empty namespaces of this compilation).
namespace de.BrileTia.UI.WPF { }
namespace de.BrileTia.UI.WPF.Objects { }
