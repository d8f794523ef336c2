/*
 * Code-behind and view model for the view that shows enrichment configurations and endpoints. The
 * view model holds one list view model for each of them.
 */
using System.Windows.Controls;
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.PIM.Editor.Anreicherung.AnreicherungenConfig;
using de.BrileTia.Metro.Dialogs;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    /// <summary>
    /// Interaktionslogik für AnreicherungenAnzeigen.xaml
    /// </summary>
    internal partial class AnreicherungenAnzeigen
    {
        #region Konstruktion

        public AnreicherungenAnzeigen()
        {
            InitializeComponent();
        }

        #endregion Konstruktion
    }

    internal class AnreicherungenAnzeigenViewModel : NotifyBase
    {
        public AnreicherungenAnzeigenViewModel()
        {
            Configurations = new AnreicherungConfigListEditControlViewModel();
            Endpoints = new AnreicherungEndpointEditListViewModel();

            // Each time the configurations report that they have loaded, the endpoint items are
            // set to null.
            Configurations.LoadedEvent += (s, e) =>
            {
                Endpoints.Items = null;
            };
        }

        #region Eigenschaften

        public AnreicherungConfigListEditControlViewModel Configurations { get; }

        public AnreicherungEndpointEditListViewModel Endpoints { get; }

        #endregion Eigenschaften
    }
}
