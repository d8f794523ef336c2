// Namespaces that the seller-data import window imports although nothing of them is used: the maker's de.BrileTia.Metro.Window
// and de.BrileTia.UI.Validation (stand-ins: empty namespaces of this compilation).
namespace de.BrileTia.Metro.Window { }
namespace de.BrileTia.UI.Validation { }
