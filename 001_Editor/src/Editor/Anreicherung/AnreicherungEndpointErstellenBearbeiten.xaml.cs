/*
 * Code-behind of the window that creates or edits a single endpoint. The given or new endpoint
 * becomes the DataContext, so bindings edit it directly. The OK button is enabled only while
 * Designation is not blank, and this is re-checked on every property change. The change handler is
 * detached when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using de.BrileTia.UI.Utilities;
using de.BrileTia.Core;
using de.BrileTia.UI;
using de.BrileTia.UI.Converter;
using de.BrileTia.Core.UI;
using de.BrileTia.Core.UI.Validator;
using de.BrileTia.UI.Dialogs;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    using Objects = de.BrileTia.PIM.Objects;
    /// <summary>
    /// Interaktionslogik für AnreicherungEndpointErstellenBearbeiten.xaml
    /// </summary>
    internal partial class AnreicherungEndpointErstellenBearbeiten
    {
        #region Felder

        private readonly Objects.Anreicherung.AnreicherungEndpoint vModel;

        #endregion Felder

        #region Konstruktion
        /// <summary>
        /// Create case: starts from a new, empty endpoint.
        /// </summary>
        public AnreicherungEndpointErstellenBearbeiten() : this(new Objects.Anreicherung.AnreicherungEndpoint())
        {
        }

        public AnreicherungEndpointErstellenBearbeiten(Objects.Anreicherung.AnreicherungEndpoint ep)
        {
            InitializeComponent();

            this.vModel = ep;
            this.vModel.PropertyChanged += VModel_PropertyChanged;

            DataContext = vModel;

            // Runs the check once before any change so OK starts in the right state. For example,
            // a new endpoint with an empty Designation opens with OK disabled.
            VModel_PropertyChanged(this.vModel, new PropertyChangedEventArgs(null));
        }

        #endregion Konstruktion

        #region Eigenschaften

        /// <summary>
        /// Returns the same instance the bindings edited, so the caller receives the user's input.
        /// </summary>
        public Objects.Anreicherung.AnreicherungEndpoint Endpoint => vModel;

        #endregion Eigenschaften

        #region Methoden

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Detaching the handler means the endpoint no longer references this window after it
            // closes.
            this.vModel.PropertyChanged -= VModel_PropertyChanged;
            base.OnClosing(e);
        }

        private void VModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            dialogResultButtonStrip.OkIsEnabled = !String.IsNullOrWhiteSpace(this.vModel.Designation);
        }

        #endregion Methoden
    }
}
