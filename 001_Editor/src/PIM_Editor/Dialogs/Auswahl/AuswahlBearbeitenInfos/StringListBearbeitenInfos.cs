/*
 * Configures a selection list over the localized values of one string set. It supplies two grid
 * columns, a filter element that shares the view model, and one extra button for bulk word
 * replacement. The button's command runs inside a progress dialog. It splits every value into
 * words and lets the user type replacements in a table dialog. It then rewrites the matching words
 * in the in-memory items and writes each changed item to the database in a single transaction.
 * After ProgressDialog.Show returns, the loading flag is reset and Items is set to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.UI;
using de.BrileTia.UI.Converter;
using MahApps.Metro.IconPacks;
using de.BrileTia.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.Data.SQL.Builder;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos
{
    class StringListBearbeitenInfos : ListBearbeitenInfos
    {
        /// <summary>
        /// One distinct word found in the values, paired with the text that should take its place;
        /// the table dialog edits ReplaceWith through the property setter.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Source}")]
        private class ReplacableWord : NotifyBase
        {
            private string _ReplaceWith;

            public ReplacableWord(string source)
            {
                this.Source = source;
                // Starts equal to Source, so a word the user leaves untouched reports
                // WordDidChange as false and is skipped during replacement.
                _ReplaceWith = source;
            }

            public string ReplaceWith
            {
                get { return _ReplaceWith; }
                set
                {
                    _ReplaceWith = value;
                    RaisePropertyChanged(nameof(ReplaceWith));
                    // WordDidChange is derived from ReplaceWith, so its change is raised too and
                    // bindings to it stay current.
                    RaisePropertyChanged(nameof(WordDidChange));
                }
            }

            [QuickViewOrder(0)]
            public string Source { get; }

            [QUickViewHide]
            public bool WordDidChange => Source != ReplaceWith;

            /// <summary>
            /// Equality and hash code use only Source, so the HashSet keeps one entry per exact
            /// spelling whatever ReplaceWith holds; "Red" and "red" count as two words.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is ReplacableWord word && Source.Equals(word.Source);
            }

            public override int GetHashCode()
            {
                return Source.GetHashCode();
            }
        }

        public StringListBearbeitenInfos(long? setid, de.BrileTia.Data.ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> connectionTransactionPair) :
           base(new Stammdaten.StringListEditViewModel(setid, connectionTransactionPair, false))
        {

        }

        /// <summary>
        /// A new replace button is built each time this property is read.
        /// </summary>
        public override IEnumerable<Button> AdditionnalControls => this.GetReplaceButton().ToOneElementArray();

        /// <summary>
        /// Value of the item whose IDLand equals the configured default land, or null when FindItem
        /// yields no item.
        /// </summary>
        public string DefaultPimString => ((Stammdaten.StringListEditViewModel)this.ViewModel).Items.FindItem(i=>i.IDLand == App.CurrentSettings.GeneralSettings.DefaultLandID)?.Value;

        public override string SelectedValuePath => nameof(PIMString.Value);
        public override IEnumerable<AuswahlBaseColumnInfo> GetColumns()
        {
            return new AuswahlBaseColumnInfo[]
            {
                new AuswahlBaseColumnInfo(AppEx.AppFindString("language"), nameof(PIMString.LandBezeichnung)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("value"), new Binding(nameof(PIMString.Value)) { Converter = new MultilineStringToSingleLineStringConverter() })
            };
        }

        protected override UIElement GetNewFilterElement()
        {
            // Gets the same view model as DataContext, so filtering and the replace command work
            // on the same SearchText and Items.
            return new Filter.StringsFilterElement() { DataContext = this.ViewModel};
        }

        private Button GetReplaceButton()
        {
            Button button = new Button
            {
                Content = new PackIconFontAwesome { Kind = PackIconFontAwesomeKind.ExchangeAltSolid, Width = 8, Height = 8 }
            };
            button.SetResourceReference(FrameworkElement.ToolTipProperty, "replace");
            button.CommandParameter = this.ViewModel;
            // CanExecute is true only while Items is non-null and non-empty; the parameter is this
            // list's view model.
            button.Command = new RelayICommand<Stammdaten.StringListEditViewModel>(p => p.Items != null&& p.Items.Count > 0, p =>
            {
                ProgressDialog.Show(pd =>
                {
                    p.IsLoading = true;
                    // First phase: one progress step per item while words are collected, with
                    // cancelling disabled.
                    pd.Max = p.Items.Count;
                    pd.CanCancel = false;
                    pd.IsIndeterminate = false;
                    HashSet<ReplacableWord> words = new HashSet<ReplacableWord>();
                    var buffer = new StringBuilder(64);
                    // Flushes the current word. Only words of at least two characters are kept,
                    // and when SearchText is set only those that contain it, ignoring case. For
                    // example, "a+Red car" with search "car" yields "a" (dropped, too short),
                    // "Red" (no match) and "car" (kept). The buffer is cleared in every case.
                    Action appendBuffer = () =>
                    {
                        if(buffer.Length > 1)
                        {
                            var word = buffer.ToString();
                            bool hasSearch = !string.IsNullOrWhiteSpace(p.SearchText);
                            if (!hasSearch || (hasSearch && word.IndexOf(p.SearchText, StringComparison.OrdinalIgnoreCase) >= 0))
                            {
                                words.Add(new ReplacableWord(word));
                            }
                        }

                        buffer.Clear();
                    };
                    foreach (var pim in p.Items)
                    {
                        pd.Increment();
                        string value = pim.Value;
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            for (int i = 0; i < value.Length; i++)
                            {
                                // Whitespace and '+' separate words, the same separators the
                                // replacement regex accepts around a word.
                                if (char.IsWhiteSpace(value[i]) || value[i] == '+')
                                {
                                    appendBuffer();
                                }
                                else
                                    buffer.Append(value[i]);
                            }

                            // Flushes the last word of this value so it does not merge with the
                            // first word of the next value.
                            appendBuffer();
                        }
                    }

                    appendBuffer();

                    // The table dialog runs on the progress dialog's dispatcher and allows editing
                    // only ReplaceWith; a false result ends the operation with nothing changed.
                    if (!pd.Dispatcher.Invoke(() =>
                    {
                        return TableResultDialog<ReplacableWord>.ShowAsDialog(AppEx.AppFindString("replace"), false, words, new[] { nameof(ReplacableWord.ReplaceWith) });
                    }))
                        return;

                    pd.IsIndeterminate = true;
                    pd.CanCancel = true;
                    // Only words whose ReplaceWith differs from Source are processed; if there are
                    // none, or the user cancelled, nothing is changed.
                    var noneCopyWords = new List<ReplacableWord>(words.FindItems(i=>i.WordDidChange));
                    if (noneCopyWords.Count == 0 || pd.IsCanceled)
                        return;
                    pd.Max = noneCopyWords.Count;
                    pd.Value = 0;
                    pd.IsIndeterminate = false;
                    pd.Message = AppEx.AppFindString("replacing");
                    var hasUpdatetedValue = new List<PIMString>();
                    foreach (var w in noneCopyWords)
                    {
                        pd.Increment();
                        foreach (var item in p.Items)
                        {
                            if (item.Value != null)
                            {
                                // The lookarounds match the word only as a whole token, bounded by
                                // start, end, whitespace or '+', and the separators themselves are
                                // left in place. Escape makes characters such as '.' literal, and
                                // the evaluator inserts ReplaceWith as plain text, so '$' in it is
                                // not a substitution. Example: "Red" becomes "Blue" in
                                // "Red+Redwood", giving "Blue+Redwood".
                                var newValue = Regex.Replace(item.Value, @"(?<=^|[\s+])" + Regex.Escape(w.Source) + @"(?=$|[\s+])", m => w.ReplaceWith);
                                if (newValue != item.Value)
                                {
                                    item.Value = newValue;
                                    // Each item is recorded once, identified by string set and
                                    // land, even when several words change it.
                                    if (!hasUpdatetedValue.Contains(i => i.IDStringSet == item.IDStringSet && i.IDLand == item.IDLand))
                                    {
                                        hasUpdatetedValue.Add(item);
                                    }
                                }
                            }
                        }

                        // Cancelling here returns before any database work, so the values already
                        // rewritten stay changed in memory only.
                        if (pd.IsCanceled)
                            return;
                    }

                    pd.Value = 0;
                    pd.Max = hasUpdatetedValue.Count;
                    pd.Message = AppEx.AppFindString("updating");
                    // All updates share one transaction: cancelling rolls back everything written
                    // so far, otherwise everything is committed together.
                    ConnectionHandler.SqlUseTransaction(ctpair =>
                    {
                        foreach (var w in hasUpdatetedValue)
                        {
                            pd.Increment();
                            ctpair.ExecuteNonQuery(w.ToUpdateBuilder(false));
                            if (pd.IsCanceled)
                            {
                                ctpair.Rollback();
                                return;
                            }
                        }

                        pd.Message = AppEx.AppFindString("overtake");
                        pd.IsIndeterminate = true;
                        // Cancelling is turned off before the commit, so it is no longer offered
                        // once the commit starts.
                        pd.CanCancel = false;
                        ctpair.Commit();
                    });
                }, true, null);
                p.IsLoading = false;
                // Items is cleared whatever the outcome, which makes CanExecute false until items
                // are loaded again.
                p.Items = null;
            });
            return button;
        }
    }
}
