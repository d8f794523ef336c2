/*
 * Loads every language with its text in one string set, shows them in a grid, and on OK writes
 * back only the rows whose text differs from the loaded one. Load replaces the strings list and
 * records each value by language id in loadedValues, and Save compares against that record.
 * Database work uses the caller's ctpair transaction when one is given, otherwise
 * ConnectionHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Bearbeitet die Texte eines StringSets, eine Zeile je Sprache; OK schreibt die geänderten Texte.
    /// <see cref="DefaultPimString"/> ist danach der Text der Standardsprache.
    /// </summary>
    internal partial class StringListEditDialog : Window
    {
        private readonly ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair;
        /// <summary>
        /// Holds the values as loaded, keyed by language id, and Save needs an entry here for every
        /// row in strings.
        /// </summary>
        private readonly Dictionary<long, string> loadedValues = new Dictionary<long, string>();
        private readonly long setID;
        private List<PIMString> strings = new List<PIMString>();

        public StringListEditDialog(long setID, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            InitializeComponent();
            this.setID = setID;
            this.ctpair = ctpair;
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
            // A load error is shown but does not stop construction, so the dialog then opens with
            // whatever strings holds, initially an empty list.
            try
            {
                Load();
            }
            catch (Exception ex)
            {
                MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"));
            }
            // This is assigned after Load because Load swaps in a new list instance.
            stringsGrid.ItemsSource = strings;
        }

        /// <summary>Der Text der Standardsprache, ohne eingestellte Standardsprache der erste vorhandene.</summary>
        public string DefaultPimString
        {
            get
            {
                var defaultLand = App.CurrentSettings.GeneralSettings.DefaultLandID;
                var value = strings.FindItem(s => s.IDLand == defaultLand)?.Value;
                // The ?? operator only skips null, so an empty default-language text is returned
                // as "", while a missing row (null) falls back to another language.
                return value ?? strings.FindItem(s => !string.IsNullOrEmpty(s.Value))?.Value;
            }
        }

        private void Load()
        {
            // The set condition sits in the join's ON clause rather than a WHERE, so every
            // language yields a row, with Value null where the set has no text for it.
            var sb = new SelectBuilder
            {
                Fields = new FieldCollection(
                    Field.FromMappableObject<Land>(nameof(Land.ID), nameof(PIMString.IDLand)),
                    Field.FromMappableObject<Land>(nameof(Land.Bezeichnung), nameof(PIMString.LandBezeichnung)),
                    Field.FromMappableObject<PIMString>(nameof(PIMString.Value))),
                From = new JoinBuilder
                {
                    Left = TableName.FromMappableObject<Land>(),
                    Join = Join.Left,
                    Right = TableName.FromMappableObject<PIMString>(),
                    On = new AndWhere
                    {
                        FieldComparer.FromMappableObject<PIMString, Land>(nameof(PIMString.IDLand), Operator.Equal, nameof(Land.ID)),
                        FieldValueComparer.FromMappableObject<PIMString>(nameof(PIMString.IDStringSet), Operator.Equal, setID),
                    },
                },
                OrderBy = OrderBy.FromMappableObject<Land>(nameof(Land.ID)),
            };
            strings = ctpair != null
                ? ctpair.ExecuteMapAll<PIMString>(sb)
                : ConnectionHandler.SqlExecuteMapAll<List<PIMString>, PIMString>(sb);
            foreach (var s in strings)
            {
                // IDStringSet is not among the selected fields, so it is filled in here for the
                // delete and insert builders that Save uses.
                s.IDStringSet = setID;
                loadedValues[s.IDLand] = s.Value;
            }
        }

        private void Save(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ct)
        {
            // Only changed rows are written. A value loaded as "Rot" and now "Red" is
            // replace-inserted, a value loaded as "Rot" and now "" is deleted, and a value that
            // was null and is still null is skipped.
            foreach (var s in strings.Where(s => loadedValues[s.IDLand] != s.Value))
            {
                if (string.IsNullOrEmpty(s.Value))
                {
                    ct.ExecuteNonQuery(s.ToDeleteBuilder());
                }
                else
                {
                    ct.ExecuteNonQuery(s.ToReplaceInsertBuilder(true));
                }
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // This pushes a cell that is still being edited into its PIMString first, because
            // otherwise Save would compare the old value.
            stringsGrid.CommitEdit();
            try
            {
                if (ctpair != null)
                {
                    Save(ctpair);
                }
                else
                {
                    ConnectionHandler.SqlUseTransaction(Save);
                }
                // This line is reached only when Save did not throw; on an error the message is
                // shown and the dialog stays open.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"));
            }
        }
    }
}
