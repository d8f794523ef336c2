/*
 * Shows a dialog for editing one import item whose GTIN is missing, binding a view model built
 * from that item as the DataContext. Pressing OK runs the validation, and the window closes with
 * DialogResult true only when no errors are collected; otherwise the errors are listed in a
 * message box and the window stays open. Cancel closes with false. Texts for the supplier, the
 * article and its features are required only where their ID is 0, while the GTIN is checked in
 * every case.
 */
using de.BrileTia.Core.Messaging;
using de.BrileTia.Core.Text;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.BMEcat;
using de.BrileTia.PIM.Config;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor.DataStatusBar;
using de.BrileTia.PIM.Editor.Dialogs;
using de.BrileTia.PIM.Editor.Message;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools.Import;
using de.BrileTia.PIM.Tools.Import.GLEI;
using de.BrileTia.PIM.Tools.Import.StueckListe;
using de.BrileTia.UI.Dialogs;
using de.BrileTia.Updater.Dialogs;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static de.BrileTia.UI.AppEx;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    /// <summary>
    /// Interaction logic for AnreicherungenAnzeigenMissingGTINImportItemEditWindow.xaml
    /// </summary>
    partial class AnreicherungenAnzeigenMissingGTINImportItemEditWindow : MetroWindow
    {
        private readonly AnreicherungenAnzeigenMissingGTINImportItemEditViewModel vModel;

        public AnreicherungenAnzeigenMissingGTINImportItemEditWindow(ImportItem item)
        {
            InitializeComponent();

            vModel = new AnreicherungenAnzeigenMissingGTINImportItemEditViewModel(item);
            this.DataContext = vModel;
            // When the article already exists (nonzero ID), the variations tab is preselected; a
            // new article keeps the tab control's default selection.
            if (item.Artikel.ID != 0)
            {
                tabControl.SelectedIndex = tabControl.Items.IndexOf(variationsTab);
            }
        }

        /// <summary>
        /// Looks up a resource string by key, formats the optional parameters into it, and appends
        /// the result to the error list.
        /// </summary>
        private void AddErrorFormResourceKey(List<string> errors, string key, params object[] parameters)
        {
            errors.Add(AppFindString(key, parameters));
        }

        #region Window handling

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // On failure Validate has already shown the errors; returning here leaves DialogResult
            // unset, so the window stays open for corrections.
            if (!Validate(vModel.Item))
            {
                return;
            }

            this.DialogResult = true;
        }

        private bool Validate(ImportItem item)
        {
            List<string> errors = new List<string>();
            // Supplier texts, the name and the article-level features are only required for a new
            // article (ID 0); an existing article goes straight to the GTIN, size and color
            // checks.
            if(item.Artikel.ID == 0)
            {
                // neuer Artikel
                if (item.Lieferant.ID == 0)
                {
                    // neuer Lieferant
                    if (string.IsNullOrWhiteSpace(item.Lieferant.ShortCutIM32))
                    {
                        AddErrorFormResourceKey(errors, "noSupplierShorttext");
                    }
                    if (string.IsNullOrWhiteSpace(item.Lieferant.Description))
                    {
                        AddErrorFormResourceKey(errors, "noSupplierLongtext");
                    }
                }
                if(string.IsNullOrWhiteSpace(item.Artikel.Name))
                {
                    AddErrorFormResourceKey(errors, "noItemName");
                }

                ValidateMerkmal(item.Hauptgruppe, "mainGroup", errors);
                ValidateMerkmal(item.Warengruppe, "productGroup", errors);
                ValidateMerkmal(item.Serie, "series", errors);
                ValidateMerkmal(item.Label, "label", errors);
                ValidateMerkmal(item.Material, "material", errors);
            }
            // A GTIN that is absent and a GTIN of 0 are rejected alike.
            if (!item.Variation.GTIN.HasValue || item.Variation.GTIN.Value == 0L)
            {
                AddErrorFormResourceKey(errors, "noGTIN");
            }
            ValidateMerkmal(item.Groesse, "size", errors);
            ValidateMerkmal(item.Farbe, "color", errors);

            if(errors.Count == 0)
            {
                return true;
            }

            // Sixteen characters per error is only an initial capacity guess, for example 48 for
            // three errors; the builder grows past it as needed.
            StringBuilder sb = new StringBuilder(errors.Count * 16);
            // Each error is written with a leading " - ".
            errors.Join(() => sb.AppendLine(), l => { sb.Append(" - "); sb.Append(l); });

            MetroMessageBox.Show(AppFindString("followingErrorswhereFoundColonX", sb.ToString()), AppFindString("import"), MetroMessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        /// <summary>
        /// A feature with a nonzero ID passes untouched. A new one needs both its short text and
        /// its long text, and each missing text adds an error naming the feature through its
        /// localized name.
        /// </summary>
        private void ValidateMerkmal(MerkmalBase mm, string mmNameKey, List<string> errors)
        {
            if(mm.ID != 0)
            {
                return;
            }
            var mmName = AppFindString(mmNameKey);
            if (string.IsNullOrWhiteSpace(mm.ShortCutIM32))
            {
                AddErrorFormResourceKey(errors, "noMMXShorttext", mmName);
            }
            if (string.IsNullOrWhiteSpace(mm.NonLocalizedName))
            {
                AddErrorFormResourceKey(errors, "noMMXLongtext", mmName);
            }
        }
        #endregion
    }
}
