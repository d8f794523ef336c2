// Stand-in for the names of WPF base and field types (PresentationFramework), for type loading only: Mono has no WPF,
// and one PIMtools type that derives from a WPF class or holds a WPF field makes Assembly.GetTypes() fail, which
// PimTools.GetTools calls (and the Editor's App derives from Application, which EditorTests load). The runner hands these names
// in when Mono asks for PresentationFramework; nothing of WPF runs.
namespace System.Windows
{
    public class Application
    {
        public static Application Current => null;
        public object TryFindResource(object key) => null;
        protected virtual void OnStartup(StartupEventArgs e) { }
    }
    public class StartupEventArgs { }
    public class DataTemplate { }
    public class ResourceDictionary { }
}

namespace System.Windows.Controls
{
    public class UserControl { }
}
