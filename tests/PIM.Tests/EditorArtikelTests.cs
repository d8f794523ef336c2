using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using de.BrileTia.Core.Mapper;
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
using Executor = de.BrileTia.Data.ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction>;

namespace de.BrileTia.PIM.Tests
{
    /// <summary>
    /// The Editor's Artikel and variation commands on MariaDB rows: the parts below their confirmation boxes and App settings
    /// (WPF does not run here), called as the commands call them.
    /// </summary>
    public class EditorArtikelTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own prefix, so every row it creates can be found by a
        /// "prefix%" match and never collides with rows from other runs.
        /// </summary>
        private readonly string prefix = "eart-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// The value is a 13-digit number in the range 9800000000000 to 9800099999998 (Next
        /// excludes its upper bound). Tests use it for GTINs and SKU suffixes, so concurrent runs
        /// are unlikely to share values.
        /// </summary>
        private readonly long number = 9800000000000 + new Random().Next(0, 99999999);
        private readonly List<Action> cleanup = new List<Action>();

        public EditorArtikelTests()
        {
            Database.Connect();
        }

        public void Dispose()
        {
            // Deletes run in reverse insert order, so variations and Merkmal links go before the
            // Artikel, types and StringSets they point to. xUnit calls Dispose even when an
            // assertion fails.
            cleanup.AsEnumerable().Reverse().ToList().ForEach(a => a());
        }

        [Fact]
        public void FeldAuffuellen_FillValueByColumn_ReplaceWritesItsRow_ToUpper_SkuFillEmptyOrAll()
        {
            var a = Insert(new Artikel { Name = prefix, Artikelkennung = "K" + number });
            var v1 = Insert(new ArtikelVariation { IDArtikel = a.ID, Variationskennung = "01", Variationstext1 = "rot" });
            var v2 = Insert(new ArtikelVariation { IDArtikel = a.ID, Variationskennung = "02", Variationstext1 = "blau", SKU = "keep" + number });
            var items = new[] { v1, v2 };
            // The commands take database column names, not property names.
            string Column(string property) => MappableObject.GetFieldByPropertyName<ArtikelVariation>(property);

            // v2 is the selected item, so its Variationstext1 "blau" is the fill value.
            var fill = new FeldAuffüllenCommand<ArtikelVariation>(() => v2, () => items, b => { });
            Assert.Equal("blau", fill.GetFillValue(Column(nameof(ArtikelVariation.Variationstext1))));
            Assert.Equal(new[] { v1.ID, v2.ID }, fill.GetItemIDs(items));
            Assert.Equal("rot", new FeldToUpperCommand<ArtikelVariation>(() => v1, () => items, b => { }).GetFillValue(Column(nameof(ArtikelVariation.Variationstext1)), v1));

            // ReplaceInDB is protected, so ReplaceProbe exposes it. It runs inside a transaction,
            // as the command does.
            ConnectionHandler.SqlUseTransaction(ctpair => new ReplaceProbe().Replace(Column(nameof(ArtikelVariation.Variationstext1)), "dunkelrot", v1, ctpair));
            Assert.Equal(new[] { "dunkelrot", "blau" }, Reload(items).Select(v => v.Variationstext1));

            // With true, only empty SKUs are filled. v1 gets Artikelkennung plus
            // Variationskennung, for example "K9800000012345" + "01". v2 keeps "keep…".
            SKUHelper.SpecialFillSku(items, nameof(ArtikelVariation.SKU), true, v => SKUHelper.GetSKU(v, a));
            Assert.Equal(new[] { "K" + number + "01", "keep" + number }, Reload(items).Select(v => v.SKU));
            // With false, every SKU is overwritten, including v2's.
            SKUHelper.SpecialFillSku(items, nameof(ArtikelVariation.SKU), false, v => SKUHelper.GetSKU(v, a));
            Assert.Equal(new[] { "K" + number + "01", "K" + number + "02" }, Reload(items).Select(v => v.SKU));
            // The in-memory item is updated too, not only its row.
            Assert.Equal("K" + number + "02", v2.SKU);
        }

        [Fact]
        public void MergeArtikel_FillsEmptyFields_AddsMissingMerkmalTypes_MovesVariations_DeletesSource()
        {
            var (type1, type2) = (NewType(), NewType());
            var (m1a, m1b, m2) = (NewMerkmal(type1, "1a"), NewMerkmal(type1, "1b"), NewMerkmal(type2, "2"));
            var source = Insert(new Artikel { Name = prefix + "s", Zusatztext = "aus Quelle", Materialien = "Leder" });
            var target = Insert(new Artikel { Name = prefix + "t", Materialien = "Stoff" });
            var variation = Insert(new ArtikelVariation { IDArtikel = source.ID, SKU = prefix });
            Link(new ArtikelMerkmal { ForeignKey = source.ID, MerkmalID = m1a.ID });
            Link(new ArtikelMerkmal { ForeignKey = source.ID, MerkmalID = m2.ID });
            Link(new ArtikelMerkmal { ForeignKey = target.ID, MerkmalID = m1b.ID });

            Merge(new MergeArtikelCommand<Artikel>(b => { }, i => { }, () => null), source, target);

            var merged = Reload(target);
            // Non-empty target fields (Name, Materialien) are kept. Only the empty Zusatztext is
            // taken from source.
            Assert.Equal(new[] { prefix + "t", "aus Quelle", "Stoff" }, new[] { merged.Name, merged.Zusatztext, merged.Materialien });
            // m1a is dropped because the target already has a Merkmal of type1 (m1b). m2 is added
            // because type2 was missing.
            Assert.Equal(new[] { m1b.ID, m2.ID }, MerkmalIDs<ArtikelMerkmal>(target.ID));
            Assert.Equal(target.ID, Reload(variation).IDArtikel);
            Assert.Null(ConnectionHandler.SqlExecuteMapSingle<Artikel>(ById<Artikel>(source.ID)));
        }

        [Fact]
        public void MergeVariation_FillsEmptyFields_AddsMissingMerkmalTypes_DeletesSource()
        {
            var type1 = NewType();
            var m1 = NewMerkmal(type1, "1");
            var a = Insert(new Artikel { Name = prefix });
            var source = Insert(new ArtikelVariation { IDArtikel = a.ID, GTIN = number, SKU2 = "s2", Lieferantfarbe = "100 rot" });
            var target = Insert(new ArtikelVariation { IDArtikel = a.ID, SKU = "t" + number, Lieferantfarbe = "200 blau" });
            Link(new VariationsMerkmal { ForeignKey = source.ID, MerkmalID = m1.ID });

            Merge(new MergeArtikelVariationCommand<ArtikelVariation>(b => { }, i => { }, () => null), source, target);

            var merged = Reload(target);
            // GTIN and SKU2 were empty on the target and come from source. SKU and Lieferantfarbe
            // keep the target's values.
            Assert.Equal(new object[] { number, "t" + number, "s2", "200 blau" }, new object[] { merged.GTIN, merged.SKU, merged.SKU2, merged.Lieferantfarbe });
            Assert.Equal(new[] { m1.ID }, MerkmalIDs<VariationsMerkmal>(target.ID));
            Assert.Null(ConnectionHandler.SqlExecuteMapSingle<ArtikelVariation>(ById<ArtikelVariation>(source.ID)));
        }

        [Fact]
        public void DuplicateFinders_ListOnlyVariationsSharingTheirGtinOrSku()
        {
            var supplier = Insert(new Lieferant { Description = prefix });
            var a = Insert(new Artikel { Name = prefix, LieferantID = supplier.ID });
            var g1 = Insert(new ArtikelVariation { IDArtikel = a.ID, GTIN = number });
            var g2 = Insert(new ArtikelVariation { IDArtikel = a.ID, GTIN = number });
            Insert(new ArtikelVariation { IDArtikel = a.ID, GTIN = number + 1 });
            var s1 = Insert(new ArtikelVariation { IDArtikel = a.ID, SKU = "dup" + prefix });
            var s2 = Insert(new ArtikelVariation { IDArtikel = a.ID, SKU = "dup" + prefix });
            Insert(new ArtikelVariation { IDArtikel = a.ID, SKU = "one" + prefix });

            // IDs are sorted so the assertions do not depend on the query's row order.
            long[] Found(object finder) => ConnectionHandler.SqlExecuteMapAll<List<AuswahlArtikelVariation>, AuswahlArtikelVariation>(Query(finder))
                .Select(v => v.ID).OrderBy(id => id).ToArray();

            Assert.Equal(new[] { g1.ID, g2.ID }, Found(new DuplicatEANFinderViewModel { GTINFilter = number }));
            // A GTIN held by only one variation is not a duplicate.
            Assert.Empty(Found(new DuplicatEANFinderViewModel { GTINFilter = number + 1 }));
            var rows = ConnectionHandler.SqlExecuteMapAll<List<AuswahlArtikelVariation>, AuswahlArtikelVariation>(Query(new DuplicatSKUFinderViewModel { Lieferant = supplier }));
            Assert.Equal(new[] { s1.ID, s2.ID }, rows.Select(v => v.ID).OrderBy(id => id));
            // Each row carries the Artikel name and the supplier's Description.
            Assert.All(rows, v => Assert.Equal(prefix + " " + prefix, v.Artikelname + " " + v.LieferantName));
        }

        [Fact]
        public void HauptgruppeVonWarengruppe_GroupsArticlesByWarengruppe_AndClearsTheirOldHauptgruppe()
        {
            var (wgType, hgType) = (NewType(), NewType());
            var (wg12, wg34) = (NewMerkmal(wgType, "12"), NewMerkmal(wgType, "34"));
            var hgOld = NewMerkmal(hgType, "9");
            var (x, y, z) = (Insert(new EditorArtikel { Name = prefix + "x" }), Insert(new EditorArtikel { Name = prefix + "y" }), Insert(new EditorArtikel { Name = prefix + "z" }));
            Link(new ArtikelMerkmal { ForeignKey = x.ID, MerkmalID = wg12.ID });
            Link(new ArtikelMerkmal { ForeignKey = y.ID, MerkmalID = wg34.ID });
            Link(new ArtikelMerkmal { ForeignKey = z.ID, MerkmalID = wg12.ID });
            Link(new ArtikelMerkmal { ForeignKey = x.ID, MerkmalID = hgOld.ID });
            Link(new ArtikelMerkmal { ForeignKey = z.ID, MerkmalID = hgOld.ID });
            var command = new HauptgruppeVonWarengruppeAuffüllenCommand(() => new[] { x, y }, () => { }, b => { });
            // The command's private steps are called directly because Execute runs behind a
            // confirmation box.
            MethodInfo Private(string name) => typeof(HauptgruppeVonWarengruppeAuffüllenCommand).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);

            Dictionary<Merkmal, List<EditorArtikel>> map = null;
            ConnectionHandler.SqlUseTransaction(ctpair =>
            {
                // Only x and y are passed, so z's links must stay as they were.
                map = (Dictionary<Merkmal, List<EditorArtikel>>)Private("GetWarengtuppenArtikelMap").Invoke(command, new object[] { new MerkmalZuweisung { Type = MERKMALTYPE.WARENGRUPPE, TypeID = wgType.ID }, new[] { x, y }, ctpair });
                Private("DeleteOldHauptgruppen").Invoke(command, new object[] { new MerkmalZuweisung { Type = MERKMALTYPE.HAUPTGRUPPE, TypeID = hgType.ID }, new[] { x, y }, ctpair });
            });

            // Keys are Warengruppe Merkmale, with the prefix stripped from codes and names. x and
            // y fall into different groups.
            Assert.Equal(new[] { "12: x", "34: y" }, map.Select(p => p.Key.ShortCutIM32.Substring(prefix.Length) + ": " + string.Join(",", p.Value.Select(a => a.Name.Substring(prefix.Length)))).OrderBy(s => s));
            // x loses its old Hauptgruppe. z keeps it because it was not among the passed
            // articles.
            Assert.Equal(new[] { wg12.ID }, MerkmalIDs<ArtikelMerkmal>(x.ID));
            Assert.Equal(new[] { wg12.ID, hgOld.ID }, MerkmalIDs<ArtikelMerkmal>(z.ID));
        }

        [Fact]
        public void ArtikelRating_CountsFilledFields_AndTheRatingFilterFindsTheLetter()
        {
            Artikel Rated(string name, Artikel a)
            {
                a.Name = prefix + name;
                // Ratings are computed before the insert so the stored row carries them.
                a.RefreshRatings();
                return Insert(a);
            }
            var full = Rated("full", new Artikel { Zusatztext = "z", EK = 1, VK = 2, Gewicht = 1.5, Materialien = "m" });
            Rated("half", new Artikel { Zusatztext = "z", EK = 1 });
            Rated("name", new Artikel());

            // The test expects six of seven counted fields filled for "full".
            Assert.Equal((6, 7), (full.Rating, full.MaxRating));
            string[] Names(string letter) => ConnectionHandler.SqlExecuteMapAll<List<Artikel>, Artikel>(new SelectBuilder
            {
                Fields = TableName.FromMappableObject<Artikel>(),
                From = TableName.FromMappableObject<Artikel>(),
                Where = Like.FromMappableObject<Artikel>(nameof(Artikel.Name), prefix + "%"),
                OrderBy = OrderBy.FromMappableObject<Artikel>(nameof(Artikel.Name)),
            }.AddRatingFilter<Artikel>(letter)).Select(a => a.Name.Substring(prefix.Length)).ToArray();

            Assert.Equal(new[] { "full" }, Names("A"));
            Assert.Equal(new[] { "half" }, Names("D"));
            // "!A" returns every prefixed Artikel not rated A.
            Assert.Equal(new[] { "half", "name" }, Names("!A"));
        }

        /// <summary>The transaction of MergeCommandBase.Execute once its box is confirmed: target updated with the merged values, Merkmale, the command's own merge, source deleted.</summary>
        private static void Merge<T, M>(MergeCommandBase<T, M> command, T source, T target) where T : IDAddedChangedObject where M : HasMerkmalBase
        {
            // This mirrors the order in Execute. Target is merged in memory first so the update
            // writes the combined values. Source is deleted last, after its Merkmale and, for an
            // Artikel, its variations have been moved to the target.
            MappableObject.Merge(target, source);
            var type = typeof(MergeCommandBase<T, M>);
            ConnectionHandler.SqlUseTransaction(ctpair =>
            {
                ctpair.ExecuteNonQuery(target.ToUpdateBuilder());
                type.GetMethod("MergeMerkmale", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(command, new object[] { source, target, ctpair });
                type.GetMethod("AdditionalMerge", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(command, new object[] { source, target, ctpair });
                ctpair.ExecuteNonQuery(source.ToDeleteBuilder());
            });
        }

        /// <summary>
        /// GetSelectBuilderInternal is declared three base classes above the finder view models.
        /// Inserting or removing a level in that hierarchy breaks this lookup.
        /// </summary>
        private static SelectBuilder Query(object listViewModel) =>
            (SelectBuilder)listViewModel.GetType().BaseType.BaseType.BaseType.GetMethod("GetSelectBuilderInternal", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(listViewModel, null);

        private static SelectBuilder ById<T>(long id) where T : MappableObject => new SelectBuilder
        {
            Fields = TableName.FromMappableObject<T>(),
            From = TableName.FromMappableObject<T>(),
            Where = FieldValueComparer.FromMappableObject<T>("ID", Operator.Equal, id),
        };

        private static T Reload<T>(T item) where T : IDObject, new() => ConnectionHandler.SqlExecuteMapSingle<T>(ById<T>(item.ID));

        private static T[] Reload<T>(IEnumerable<T> items) where T : IDObject, new() => items.Select(Reload).ToArray();

        private static long[] MerkmalIDs<M>(long foreignKey) where M : HasMerkmalBase, new() =>
            ConnectionHandler.SqlExecuteMapAll<List<M>, M>(new SelectBuilder
            {
                Fields = TableName.FromMappableObject<M>(),
                From = TableName.FromMappableObject<M>(),
                Where = FieldValueComparer.FromMappableObject<M>(nameof(HasMerkmalBase.ForeignKey), Operator.Equal, foreignKey),
            }).Select(m => m.MerkmalID).OrderBy(id => id).ToArray();

        /// <summary>
        /// Each type and Merkmal needs its own StringSet row, inserted first for its ID.
        /// </summary>
        private MerkmalType NewType() => Insert(new MerkmalType { StringSetID = Insert(new StringSet()).ID });

        private Merkmal NewMerkmal(MerkmalType type, string code) =>
            Insert(new Merkmal { MerkmalTypeID = type.ID, ShortCutIM32 = prefix + code, StringSetID = Insert(new StringSet()).ID });

        private T Insert<T>(T item) where T : IDObject
        {
            // The insert's result becomes the item's ID, which later deletes and reloads rely on.
            item.ID = ConnectionHandler.SqlExecuteNonQuery(item.ToInsertBuilder(false));
            cleanup.Add(() => ConnectionHandler.SqlExecuteNonQuery(item.ToDeleteBuilder()));
            return item;
        }

        private void Link<T>(T item) where T : HasMerkmalBase
        {
            ConnectionHandler.SqlExecuteNonQuery(item.ToInsertBuilder(true));
            // This removes every link of the foreign key, not just this one. When the same key is
            // linked twice, the second delete finds nothing.
            cleanup.Add(() => ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder
            {
                TableName = TableName.FromMappableObject<T>(),
                Where = FieldValueComparer.FromMappableObject<T>(nameof(HasMerkmalBase.ForeignKey), Operator.Equal, item.ForeignKey),
            }));
        }

        private class ReplaceProbe : FeldAuffüllenReplaceArtikelName<ArtikelVariation>
        {
            /// <summary>
            /// The delegates are never used, because only ReplaceInDB is called.
            /// </summary>
            public ReplaceProbe() : base(() => null, () => null, b => { }) { }

            public void Replace(string fieldName, string newValue, ArtikelVariation item, Executor ctpair) => ReplaceInDB(fieldName, newValue, item, ctpair);
        }
    }
}
