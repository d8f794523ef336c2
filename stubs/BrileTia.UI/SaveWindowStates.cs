// Stand-in for de.BrileTia.UI.SaveWindowState.SaveWindowStates (the maker's WPF framework, not available):
// where window states are kept.
namespace de.BrileTia.UI.SaveWindowState
{
    public partial class SaveWindowStates
    {
        /// <summary>The folder that window states are saved to, instead of the default one.</summary>
        public static string ForceDirectory { get; set; }
    }
}
