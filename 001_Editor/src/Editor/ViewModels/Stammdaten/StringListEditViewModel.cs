using System;
using System.Linq;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Die Texte eines StringSets, einer je Sprache (mit allLanguages jede Sprache, auch ohne Text). Hinzufügen fragt Sprache
    /// und Text ab, Ändern den Text; ein StringSet ohne ID wird beim ersten Text angelegt.
    /// <see cref="HauptbeschreibungChangedEvent"/> meldet den neuen Text der Standardsprache.
    /// </summary>
    class StringListEditViewModel : ListEditViewModel<PIMString, string>
    {
        /// <summary>
        /// When true, languages without a text are listed too, through a left join, and the list
        /// loads before any set exists.
        /// </summary>
        private readonly bool allLanguages;

        public StringListEditViewModel(long setID) : this(setID, null, false) { }

        public StringListEditViewModel(long? setID, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> connectionTransactionPair, bool allLanguages)
        {
            SetID = setID;
            ConnectionTransactionPair = connectionTransactionPair;
            this.allLanguages = allLanguages;
        }

        public event EventHandler<string> HauptbeschreibungChangedEvent;

        public long? SetID { get; private set; }

        protected override SelectBuilder GetSelelectBuilder()
        {
            // With no set and no all-languages mode, there is nothing to load and null is
            // returned.
            if (SetID == null && !allLanguages)
            {
                return null;
            }

            // The set filter sits in the ON clause, not in WHERE, so the left join keeps languages
            // without text as rows with a null Value. Without a set, SetID ?? 0 is used, and no
            // joined text is expected.
            var sb = new SelectBuilder
            {
                Fields = new FieldCollection(
                    Field.FromMappableObject<Land>(nameof(Land.ID), nameof(PIMString.IDLand)),
                    Field.FromMappableObject<Land>(nameof(Land.Bezeichnung), nameof(PIMString.LandBezeichnung)),
                    Field.FromMappableObject<PIMString>(nameof(PIMString.IDStringSet)),
                    Field.FromMappableObject<PIMString>(nameof(PIMString.Value))),
                From = new JoinBuilder
                {
                    Left = TableName.FromMappableObject<Land>(),
                    Join = allLanguages ? Join.Left : Join.Inner,
                    Right = TableName.FromMappableObject<PIMString>(),
                    On = new AndWhere
                    {
                        FieldComparer.FromMappableObject<PIMString, Land>(nameof(PIMString.IDLand), Operator.Equal, nameof(Land.ID)),
                        FieldValueComparer.FromMappableObject<PIMString>(nameof(PIMString.IDStringSet), Operator.Equal, SetID ?? 0),
                    },
                },
                OrderBy = OrderBy.FromMappableObject<Land>(nameof(Land.ID)),
            };
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // The search matches anywhere in the text. Rows with a null Value fail LIKE, so
                // empty languages drop out while searching.
                sb.Where = Like.FromMappableObject<PIMString>(nameof(PIMString.Value), "%" + SearchText + "%");
            }
            return sb;
        }

        protected override PIMString GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // Only languages that already have a text are excluded; empty rows stay selectable.
            var dlg = new LandAuswahlDialog(Items.Where(s => s.Value != null).Select(s => s.IDLand).ToList());
            if (dlg.ShowDialog() != true)
            {
                return default;
            }
            var value = TextEingabeDialog.Show(AppEx.AppFindString("value"));
            if (value == null)
            {
                return default;
            }
            // The first text creates the set. The value returned by the insert becomes the ID, and
            // SetID keeps it so later adds reuse it.
            if (SetID == null)
            {
                var ss = new StringSet();
                SetID = ss.ID = ctpair.ExecuteNonQuery(ss.ToInsertBuilder(false));
            }
            return new PIMString { IDStringSet = SetID.Value, IDLand = dlg.SelectedItem.ID, LandBezeichnung = dlg.SelectedItem.Bezeichnung, Value = value };
        }

        protected override void InsertItem(PIMString newItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // The replace-insert overwrites any text of the same set and language. The existing
            // row for that language is removed from Items so the language is not listed twice.
            ctpair.ExecuteNonQuery(newItem.ToReplaceInsertBuilder(true));
            var old = Items.FirstOrDefault(s => s.IDLand == newItem.IDLand);
            if (old != null)
            {
                Items.Remove(old);
            }
        }

        protected override bool ModifyItem(PIMString copy)
        {
            var value = TextEingabeDialog.Show(copy.LandBezeichnung, lastValue: copy.Value);
            // Cancelling, or entering the same text, counts as no change.
            if (value == null || value == copy.Value)
            {
                return false;
            }
            copy.Value = value;
            // Carries a set that was created after this item was loaded.
            copy.IDStringSet = SetID ?? copy.IDStringSet;
            return true;
        }

        protected override void UpdateItem(PIMString original, PIMString copy, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // An empty row edited before any set exists creates the set here.
            if (SetID == null)
            {
                var ss = new StringSet();
                SetID = copy.IDStringSet = ss.ID = ctpair.ExecuteNonQuery(ss.ToInsertBuilder(false));
            }
            ctpair.ExecuteNonQuery(copy.ToReplaceInsertBuilder(true));
        }

        protected override void PostAdd(PIMString newItem) => OnStringChanged(newItem);

        protected override void PostUpdate(PIMString item, bool editSuccessfull)
        {
            if (editSuccessfull)
            {
                OnStringChanged(item);
            }
        }

        private void OnStringChanged(PIMString item)
        {
            // Only the text of the default language raises HauptbeschreibungChangedEvent.
            if (item != null && item.IDLand == App.CurrentSettings.GeneralSettings.DefaultLandID)
            {
                HauptbeschreibungChangedEvent?.Invoke(this, item.Value);
            }
        }
    }
}
