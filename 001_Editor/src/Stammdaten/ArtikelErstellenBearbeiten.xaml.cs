/*
 * Code-behind for an article edit window that carries its search and tab state across sessions. On
 * the first Loaded event it opens a tooltip anchored to the window, and each activation moves
 * keyboard focus to the text box. When window state is saved, the view model's search handler
 * index, selected value and per-handler search strings, plus the selected tab, are packed into a
 * SaveWindowStatesData. When state is loaded, the index, tab and strings are written back.
 */
using ControlzEx;
using de.BrileTia.Core;
using de.BrileTia.UI;
using de.BrileTia.UI.SaveWindowState;
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    public partial class ArtikelErstellenBearbeiten : MetroWindow
    {
        public ArtikelErstellenBearbeiten()
        {
            InitializeComponent();
            Loaded += MetroWindow_LoadedFireOnce;
        }



        public bool WindowCommandInit { get; private set; }



        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Runs on every activation, so focus returns to the text box whenever the user comes back
        /// to the window.
        /// </summary>
        private void MetroWindow_Activated(object sender, EventArgs e)
        {
            KeyboardNavigationEx.Focus(textBox);
        }
        private void MetroWindow_LoadedFireOnce(object sender, RoutedEventArgs e)
        {
            // Unsubscribes before doing anything else, so the tooltip opens only on the first
            // Loaded event even if the window raises Loaded again.
            Loaded -= MetroWindow_LoadedFireOnce;
            // Anchoring to the window itself positions the tooltip relative to the whole window
            // rather than to one control.
            tooltip.PlacementTarget = this;
            tooltip.IsOpen = true;
        }
        private void Sws_StatesLoaded(object sender, StatesLoadedSavingEventArgs e)
        {
            // Leaves the window untouched when no saved data of the expected type exists or when
            // WindowCommandInit is true.
            if (!(e.StateObject.Additional is SaveWindowStatesData stateVModel) || WindowCommandInit) return;

            vModel.SearchHandlerIndex = stateVModel.CurrentSearchHandlerIndex;
            // A saved tab index is applied only if that tab still exists: with 3 tabs a stored
            // index of 3 is ignored and the current tab stays.
            if (tabControl.Items.Count > stateVModel.EditTabSelectedIndex)
                tabControl.SelectedIndex = stateVModel.EditTabSelectedIndex;

            // A null value array gives zero iterations, and TryGet skips indexes the current
            // handler list lacks, so 5 saved values with 4 handlers restore only the first 4.
            for (int i = 0; i < (stateVModel.SearchHandlerValues?.Length ?? 0); i++)
            {
                if (vModel.SearchHandlers.TryGet(i, out ArtikelErstellenBearbeitenViewModel.ISearch search))
                    search.SelectedValueString = stateVModel.SearchHandlerValues[i];
            }
        }
        private void Sws_StatesSaving(object sender, StatesLoadedSavingEventArgs e)
        {
            SaveWindowStatesData stateVModel = new SaveWindowStatesData
            {
                CurrentSearchHandlerIndex = vModel.SearchHandlerIndex,
                SelectedValue = vModel.SelectedValue,
                EditTabSelectedIndex = tabControl.SelectedIndex,
            };
            // Values are stored in handler order, and that position is the only link back to a
            // handler on restore, so reordering the handlers mixes up restored values.
            stateVModel.SearchHandlerValues = vModel.SearchHandlers.Select(i => i.SelectedValueString).ToArray();
            e.StateObject.Additional = stateVModel;
        }
        /// <summary>
        /// Marked serializable so it can be stored inside the window state as its Additional
        /// object.
        /// </summary>
        [Serializable]
        public class SaveWindowStatesData
        {
            public int CurrentSearchHandlerIndex { get; set; }
            public int EditTabSelectedIndex { get; set; }
            public string[] SearchHandlerValues { get; internal set; }
            public long SelectedValue { get; set; }
        }
    }
}
