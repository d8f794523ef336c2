using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using Xunit;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests
{
    /// <summary>The SQL of the Editor's master-data lists on MariaDB rows (below their windows: WPF does not run here).</summary>
    public class EditorListTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps each test's rows apart from other runs on the same database, and every
        /// query below filters on it. "elist-" is 6 characters, so Substring(6) at the Merkmal
        /// shortcuts yields the 10 hex digits.
        /// </summary>
        private readonly string prefix = "elist-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// Run in the order they were added, before Dispose deletes the suppliers.
        /// </summary>
        private readonly List<Action> cleanup = new List<Action>();

        public EditorListTests()
        {
            Database.Connect();
        }

        public void Dispose()
        {
            // Documents added in a test point at a supplier, so the cleanup actions run before the
            // suppliers are deleted.
            cleanup.ForEach(a => a());
            // Supplier() registers no cleanup of its own: its rows go here, by the Description
            // prefix.
            Delete<Lieferant>(Like.FromMappableObject<Lieferant>(nameof(Lieferant.Description), prefix + "%"));
        }

        [Fact]
        public void LieferantList_FreigegebenAktivGepflegtBlacklist_WithSupplierLimit()
        {
            var a = Supplier("a", true, true);
            var b = Supplier("b", true, true);
            Supplier("c", true, true);
            var d = Supplier("d", true, false);
            var e = Supplier("e", false, true);
            // The list's blacklist holds a, while the whitelist added below leaves a, b, d and e.
            var list = new LieferantListProbe(new[] { a.ID }) { FreigegebenFilter = true, AktivGepflegtFilter = true };

            // the list's own filters, and the whitelist the Editor adds for a limited user (EditorUserHelper.AddSupplierLimit)
            var sb = OwnSuppliers(list.Where()).AddSupplierLimit<Lieferant>(nameof(Lieferant.ID), new[] { a.ID, b.ID, d.ID, e.ID }, SupplierAccessLimitType.WhiteList);

            // Only b is left: a is blacklisted, c is outside the whitelist, d is not AktivGepflegt
            // and e is not Freigegeben.
            Assert.Equal(new[] { prefix + "b" }, Descriptions(sb));
        }

        [Fact]
        public void FilterExpression_OrsPositiveBlocks_AndsNegatedOnes_WildcardsAsTyped()
        {
            Supplier("rot", false, false);
            Supplier("blau", false, false);
            Supplier("rotgruen", false, false);

            IWhereBuilder Parse(string filter) => FilterHelper.ParseFilterExpression<Lieferant>(nameof(Lieferant.Description), filter, true);

            // A block matches anywhere in the name, so "rot" also finds rotgruen.
            Assert.Equal(new[] { prefix + "blau", prefix + "rot", prefix + "rotgruen" }, Descriptions(OwnSuppliers(Parse("rot,blau"))));
            // The negated block drops rotgruen from what "rot" found.
            Assert.Equal(new[] { prefix + "rot" }, Descriptions(OwnSuppliers(Parse("rot,!gruen"))));
            // With a wildcard typed, none is added after the text, so only names ending in "rot"
            // match and rotgruen drops out.
            Assert.Equal(new[] { prefix + "rot" }, Descriptions(OwnSuppliers(Parse("*rot"))));
        }

        [Fact]
        public void DateRange_WithoutTime_RunsToTheEndOfTheDay_AndIncludesEmptyDates()
        {
            // 23:30 on the 10th lies inside a range ending on the 10th; 0:30 on the 11th lies
            // outside it.
            Supplier("in", false, false, new DateTime(2020, 5, 10, 23, 30, 0));
            Supplier("next", false, false, new DateTime(2020, 5, 11, 0, 30, 0));
            Supplier("none", false, false);
            int changes = 0;
            // The callback counts changes: the two dates set here and the Clear below make the 3
            // asserted later.
            var range = new EditorDateRange(false, () => changes++) { StartDate = new DateTime(2020, 5, 10), EndDate = new DateTime(2020, 5, 10) };

            var where = range.GetWhereBuilder<Lieferant>(nameof(Lieferant.LastProductUpdate));

            // "none" has no LastProductUpdate and still counts as inside the range.
            Assert.Equal(new[] { prefix + "in", prefix + "none" }, Descriptions(OwnSuppliers(where)));
            range.Clear();
            Assert.Equal(3, changes);
            // With no dates left, there is no condition to add.
            Assert.Null(range.GetWhereBuilder<Lieferant>(nameof(Lieferant.LastProductUpdate)));
        }

        [Fact]
        public void UniqueHelper_InsertAllowsNoRow_UpdateItsOwn()
        {
            var own = Supplier("u", false, false);
            var fields = UniqueHelper.TranslatePropNamesToFieldNames<Lieferant>(nameof(Lieferant.Description));

            // An insert may not meet any row with the same Description, not even one with a
            // matching ID.
            Assert.Throws<InvalidOperationException>(() => UniqueHelper.CheckIsUnique(new Lieferant { Description = own.Description }, ProcessMode.Insert, null, fields));
            // An update skips its own row, so this must not throw.
            UniqueHelper.CheckIsUnique(own, ProcessMode.Update, null, fields);
        }

        [Fact]
        public void MerkmalList_CountsUsage_FiltersTypeAndBlacklist_AndMerkmalFiltersFindArtikel()
        {
            var type = Insert(new MerkmalType { StringSetID = NewStringSet(prefix + "-typ") });
            // The shortcut is "A" plus the run's 10 hex digits, unique per run.
            var alpha = Insert(new Merkmal { MerkmalTypeID = type.ID, ShortCutIM32 = "A" + prefix.Substring(6), StringSetID = NewStringSet(prefix + "-alpha") });
            var beta = Insert(new Merkmal { MerkmalTypeID = type.ID, ShortCutIM32 = "B" + prefix.Substring(6), StringSetID = NewStringSet(prefix + "-beta") });
            var hidden = Insert(new Merkmal { MerkmalTypeID = type.ID, ShortCutIM32 = "C" + prefix.Substring(6), StringSetID = NewStringSet(prefix + "-hidden") });
            var x = Insert(new Artikel { Name = prefix + "x" });
            var y = Insert(new Artikel { Name = prefix + "y" });
            var v = Insert(new ArtikelVariation { IDArtikel = x.ID, SKU = prefix });
            Link(new ArtikelMerkmal { ForeignKey = x.ID, MerkmalID = alpha.ID });
            Link(new ArtikelMerkmal { ForeignKey = y.ID, MerkmalID = alpha.ID });
            Link(new ArtikelMerkmal { ForeignKey = y.ID, MerkmalID = beta.ID });
            Link(new VariationsMerkmal { ForeignKey = v.ID, MerkmalID = alpha.ID });
            Link(new VariationsMerkmal { ForeignKey = v.ID, MerkmalID = hidden.ID });

            // Own rows only: other tests' Merkmale may carry this type's ID (the import assigns the settings' type IDs).
            var rows = ConnectionHandler.SqlExecuteMapAll<List<EditorMerkmal>, EditorMerkmal>(new MerkmalListProbe(type.ID, new[] { hidden.ID }).Select())
                .Where(m => (m.NameString ?? "").StartsWith(prefix)).ToList();

            // alpha sits on articles x and y (2) and on variation v (1), and beta only on y.
            // hidden is blacklisted, so it has no row.
            Assert.Equal(new[] { $"{prefix}-alpha 2 1", $"{prefix}-beta 1 0" }, rows.Select(m => $"{m.NameString} {m.UsedInArtikelCount} {m.UsedInVariationCount}"));
            Assert.All(rows, m => Assert.Equal(prefix + "-typ", m.TypeString));

            // the search: a row matches when one of its fields (name, shortcut, non-localised name, type) holds the text
            string[] Found(string search) => ConnectionHandler.SqlExecuteMapAll<List<EditorMerkmal>, EditorMerkmal>(new MerkmalListProbe(type.ID, new[] { hidden.ID }) { SearchText = search }.Select())
                .Select(m => m.NameString).ToArray();
            // Found has no prefix filter; the run's prefix in the search text keeps out other
            // tests' rows.
            Assert.Equal(new[] { prefix + "-alpha" }, Found(prefix + "-alpha"));
            Assert.Equal(new[] { prefix + "-beta" }, Found(beta.ShortCutIM32));

            // MERKMAL1 points at this test's type, so the filters below look only at its Merkmale.
            var zuweisung = new MerkmalZuweisung { Type = MERKMALTYPE.MERKMAL1, TypeID = type.ID };
            SelectBuilder Artikel() => new SelectBuilder
            {
                Fields = TableName.FromMappableObject<Artikel>(),
                From = TableName.FromMappableObject<Artikel>(),
                Where = Like.FromMappableObject<Artikel>(nameof(Objects.Artikel.Name), prefix + "%"),
                OrderBy = OrderBy.FromMappableObject<Artikel>(nameof(Objects.Artikel.Name)),
            };
            string[] Names(SelectBuilder sb) => ConnectionHandler.SqlExecuteMapAll<List<Artikel>, Artikel>(sb).Select(a => a.Name.Substring(prefix.Length)).ToArray();

            Assert.Equal(new[] { "x", "y" }, Names(Artikel().AddMerkmalFilter<ArtikelMerkmal, Artikel>(zuweisung, "alpha")));
            // y carries alpha too, yet it matches through beta. x, with alpha only, does not
            // match.
            Assert.Equal(new[] { "y" }, Names(Artikel().AddMerkmalFilter<ArtikelMerkmal, Artikel>(zuweisung, "!alpha")));
            Assert.Equal(new[] { "y" }, Names(Artikel().AddHasMerkmalFilter<ArtikelMerkmal, Artikel>(beta.ID)));
        }

        [Fact]
        public void DocumentList_ShowsTheNameOfItsDocumentType()
        {
            var lieferant = Supplier("doc", false, false);
            var type = new DocumentType();
            ConnectionHandler.SqlUseTransaction(t =>
            {
                // as the document type list adds one: a new StringSet with the name, then the type
                type.BezeichnungStringID = Editor.PimStringHelper.CreateNewSet(t).ID;
                t.ExecuteNonQuery(new PIMString { IDStringSet = type.BezeichnungStringID, IDLand = 1, Value = prefix + "-Preisliste" }.ToInsertBuilder(true));
                new DocumentTypeProbe().Insert(type, t);
            });
            // Added before the StringSet's delete, so the type, which refers to the set, goes
            // first.
            cleanup.Add(() => ConnectionHandler.SqlExecuteNonQuery(type.ToDeleteBuilder()));
            cleanup.Add(() => ConnectionHandler.SqlExecuteNonQuery(new StringSet { ID = type.BezeichnungStringID }.ToDeleteBuilder()));
            var document = new Document { Bezeichnung = "Liste", Lieferant = lieferant.ID, DokumentType = type.ID };
            // The value returned by the insert is taken as the new row's ID.
            document.ID = (int)ConnectionHandler.SqlExecuteNonQuery(document.ToInsertBuilder(false));
            cleanup.Add(() => ConnectionHandler.SqlExecuteNonQuery(document.ToDeleteBuilder()));

            var documents = ConnectionHandler.SqlExecuteMapAll<List<Document>, Document>(new DocumentListProbe(lieferant).Select());

            // The type's name comes from its StringSet's PIMString.
            Assert.Equal(new[] { ("Liste", prefix + "-Preisliste") }, documents.Select(d => (d.Bezeichnung, d.TypeNameString)));
        }

        [Fact]
        public void List_LoadTaskAfterALoadOfNoRows_Completes()
        {
            // what a load that found no rows leaves: an empty list, not loading
            var list = new LieferantListProbe(new long[0]) { Items = new ObservableCollection<Lieferant>() };

            // A bounded wait, so a load that never finishes fails the test instead of blocking the
            // run.
            Assert.True(list.LoadTask().Wait(2000), "LoadTask did not complete");
        }

        [Fact]
        public void List_CanLoadOffWhileLoading_EndsTheLoadingState()
        {
            // IsLoading as the Items getter sets it when it starts a load; the cancelled load leaves the flag as it is
            var list = new LieferantListProbe(new long[0]) { IsLoading = true };

            list.CanLoad = false;

            Assert.False(list.IsLoading);
        }

        [Fact]
        public void StringList_AllLanguagesWithoutSet_EditingAnEmptyRow_SavesInANewSet()
        {
            var list = new StringListProbe();
            cleanup.Add(() => Delete<PIMString>(FieldValueComparer.FromMappableObject<PIMString>(nameof(PIMString.Value), Operator.Equal, prefix)));
            // SetID is null if Update never created a set; 0 then matches no row.
            cleanup.Add(() => ConnectionHandler.SqlExecuteNonQuery(new StringSet { ID = list.SetID ?? 0 }.ToDeleteBuilder()));

            // a language row without text (no set: IDStringSet 0) after ModifyItem set its new text
            ConnectionHandler.SqlUseTransaction(t => list.Update(new PIMString { IDLand = 1, Value = prefix }, t));

            Assert.NotNull(list.SetID);
            var saved = ConnectionHandler.SqlExecuteMapAll<List<PIMString>, PIMString>(new SelectBuilder
            {
                Fields = TableName.FromMappableObject<PIMString>(),
                From = TableName.FromMappableObject<PIMString>(),
                Where = FieldValueComparer.FromMappableObject<PIMString>(nameof(PIMString.Value), Operator.Equal, prefix),
            });
            // The text is stored in the set the list created, not in set 0.
            Assert.Equal(new[] { list.SetID.Value }, saved.Select(s => s.IDStringSet));
        }

        private Lieferant Supplier(string name, bool freigegeben, bool aktivGepflegt, DateTime? lastProductUpdate = null)
        {
            var l = new Lieferant { Description = prefix + name, Freigegeben = freigegeben, AktivGepflegt = aktivGepflegt, LastProductUpdate = lastProductUpdate };
            l.ID = ConnectionHandler.SqlExecuteNonQuery(l.ToInsertBuilder(false));
            return l;
        }

        /// <summary>
        /// Limited to this run's suppliers and ordered by Description, so the arrays compared above
        /// are stable.
        /// </summary>
        private SelectBuilder OwnSuppliers(IWhereBuilder where) => new SelectBuilder
        {
            Fields = TableName.FromMappableObject<Lieferant>(),
            From = TableName.FromMappableObject<Lieferant>(),
            Where = new AndWhere(Like.FromMappableObject<Lieferant>(nameof(Lieferant.Description), prefix + "%"), where),
            OrderBy = OrderBy.FromMappableObject<Lieferant>(nameof(Lieferant.Description)),
        };

        private static string[] Descriptions(SelectBuilder sb) =>
            ConnectionHandler.SqlExecuteMapAll<List<Lieferant>, Lieferant>(sb).Select(l => l.Description).ToArray();

        private long NewStringSet(string value)
        {
            var ss = Insert(new StringSet());
            Link(new PIMString { IDStringSet = ss.ID, IDLand = 1, Value = value });
            return ss.ID;
        }

        /// <summary>
        /// Registers the row's delete, so it is removed in Dispose.
        /// </summary>
        private T Insert<T>(T item) where T : IDObject
        {
            item.ID = ConnectionHandler.SqlExecuteNonQuery(item.ToInsertBuilder(false));
            cleanup.Add(() => ConnectionHandler.SqlExecuteNonQuery(item.ToDeleteBuilder()));
            return item;
        }

        private void Link<T>(T item) where T : Core.Mapper.MappableObject
        {
            ConnectionHandler.SqlExecuteNonQuery(item.ToInsertBuilder(true));
            cleanup.Add(() => ConnectionHandler.SqlExecuteNonQuery(item.ToDeleteBuilder()));
        }

        private static void Delete<T>(IWhereBuilder where) where T : Core.Mapper.MappableObject =>
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<T>(), Where = where });

        /// <summary>
        /// The probes below only lift protected members of the view models, so the tests can call
        /// them.
        /// </summary>
        private class LieferantListProbe : LieferantListViewModel
        {
            public LieferantListProbe(IEnumerable<long> blacklist) : base(blacklist) { }

            public IWhereBuilder Where() => GetAdditionalWhere();
        }

        private class StringListProbe : StringListEditViewModel
        {
            public StringListProbe() : base(null, null, true) { }

            public void Update(PIMString copy, ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> t) => UpdateItem(null, copy, t);
        }

        private class DocumentTypeProbe : DocumentTypeListEditViewModel
        {
            public void Insert(DocumentType item, ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> t) => InsertItem(item, t);
        }

        private class DocumentListProbe : LieferantDocumentListEditViewModel
        {
            public DocumentListProbe(Lieferant lieferant) : base(lieferant) { }

            public SelectBuilder Select() => GetSelelectBuilder();
        }

        private class MerkmalListProbe : MerkmalListEditViewModel
        {
            public MerkmalListProbe(long? type, IEnumerable<long> blacklist) : base(type, blacklist) { }

            public SelectBuilder Select() => GetSelelectBuilder();
        }
    }
}
