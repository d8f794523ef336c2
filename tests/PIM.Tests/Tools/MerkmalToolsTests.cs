using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.PIM.Objects;
using Xunit;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests.Tools
{
    /// <summary>The Merkmal and data tools of PIMtools on rows the tests insert (issue 4).</summary>
    public class MerkmalToolsTests : IDisposable
    {
        /// <summary>
        /// Twelve hex characters of a new GUID, so names from parallel or earlier runs do not
        /// collide.
        /// </summary>
        private readonly string suffix = Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly User user;

        public MerkmalToolsTests()
        {
            Database.Connect();
            user = new User { Username = "merkmaltools-" + suffix, PasswordSalt = "salz", UserRole = UserRole.Admin, IsActive = true };
            user.Passwort = User.GenerateUserPasswordHash("geheim", user.PasswordSalt);
            user.ID = Insert(user);
        }

        public void Dispose()
        {
            ConnectionHandler.SqlExecuteNonQuery(user.ToDeleteBuilder());
        }

        /// <summary>
        /// Stdin gets input; the login arguments always come before the command's own arguments.
        /// </summary>
        private (int ExitCode, string Output) Run(string input, string command, params string[] args)
        {
            return PimToolsRun.RunWithInput(input, new[] { "command=" + command, "user=" + user.Username, "password=geheim" }.Concat(args).ToArray());
        }

        /// <summary>
        /// Each answer is paired with the prompt it replies to and typed in a terminal.
        /// </summary>
        private (int ExitCode, string Output) RunInTerminal(string command, string[] args, params (string Prompt, string Answer)[] answers)
        {
            return PimToolsRun.RunInTerminal(new[] { "command=" + command, "user=" + user.Username, "password=geheim" }.Concat(args).ToArray(), answers.Select(a => PimToolsRun.Step.Keys(a.Prompt, a.Answer)).ToArray());
        }

        private static long Insert(MappableObject obj) => ConnectionHandler.SqlExecuteNonQuery(obj.ToInsertBuilder(true));

        /// <summary>
        /// Inserts the set, then one PIMString per land and value, and returns the set's ID.
        /// </summary>
        private static long NewStringSet(params (long land, string value)[] strings)
        {
            var id = ConnectionHandler.SqlExecuteNonQuery(new StringSet().ToInsertBuilder(false));
            foreach (var (land, value) in strings)
            {
                Insert(new PIMString { IDStringSet = id, IDLand = land, Value = value });
            }
            return id;
        }

        /// <summary>
        /// Gives null when no row has the ID, as the unused StringSet check relies on.
        /// </summary>
        private static T Get<T>(long id) where T : IDObject, new()
        {
            return ConnectionHandler.SqlExecuteMapSingle<T>(new SelectBuilder
            {
                From = TableName.FromMappableObject<T>(),
                Where = FieldValueComparer.FromMappableObject<T>(nameof(IDObject.ID), Operator.Equal, id),
            });
        }

        private static List<T> Where<T>(string propertyName, object value) where T : MappableObject, new()
        {
            return ConnectionHandler.SqlExecuteMapAll<List<T>, T>(new SelectBuilder
            {
                From = TableName.FromMappableObject<T>(),
                Where = FieldValueComparer.FromMappableObject<T>(propertyName, Operator.Equal, value),
            });
        }

        private Land NewLand()
        {
            // Alpha2Code "zz" is shared by all tests. The unique Bezeichnung is what the land
            // search prompt is answered with.
            var land = new Land { Alpha2Code = "zz", Bezeichnung = "Merkmaltest-" + suffix };
            land.ID = Insert(land);
            return land;
        }

        /// <summary>A nested (private) class of a PIMtools tool, made by its constructor.</summary>
        private static object NewNested(string typeName, params object[] args)
        {
            var type = typeof(de.BrileTia.PIM.Tools.PimTools).Assembly.GetType(typeName, true);
            // The non-public flag reaches constructors of private nested classes; args choose the
            // constructor.
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        private static void CallImportMappableRow(object dialog, MappableObject row)
        {
            try
            {
                dialog.GetType().GetMethod("ImportMappableRow", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(dialog, new object[] { row, new TargetFieldCollection(new TargetField[0]) });
            }
            catch (TargetInvocationException ex)
            {
                // The inner exception is thrown again so Assert.Throws sees the tool's own
                // exception type, not TargetInvocationException.
                throw ex.InnerException;
            }
        }

        private static MappableObject NewRow(object dialog, params (string property, object value)[] values)
        {
            var type = dialog.GetType().BaseType.GetGenericArguments()[0];
            var row = (MappableObject)Activator.CreateInstance(type, true);
            foreach (var (property, value) in values)
            {
                type.GetProperty(property).SetValue(row, value);
            }
            return row;
        }

        [Fact]
        public void LabelAndSeriesToNonLocalizedMerkmal_TakesTheNameOfTheLandAndDeletesTheStrings()
        {
            var land = NewLand();
            // The string of the other land id must not become the name: only the chosen land
            // counts.
            var set = NewStringSet((land.ID, "Etikett " + suffix), (land.ID + 100000, "other"));
            var label = new Merkmal { MerkmalTypeID = MerkmalTypeMapLabel, StringSetID = set };
            label.ID = Insert(label);
            // A Merkmal that already has a NonLocalizedName keeps it, but its strings are deleted
            // all the same.
            var named = new Merkmal { MerkmalTypeID = MerkmalTypeMapLabel, StringSetID = NewStringSet((land.ID, "neu")), NonLocalizedName = "bleibt" };
            named.ID = Insert(named);

            // The prompt text includes the terminal's cursor position request as printed. "\r" is
            // Enter; the selection is confirmed with Enter alone.
            var run = RunInTerminal("LabelAndSeriesToNonLocalizedMerkmal", new string[0], ("Suche Land/Sprache: \x1b[6n", land.Bezeichnung + "\r"), ("Auswahl", "\r"));

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Equal("Etikett " + suffix, Get<Merkmal>(label.ID).NonLocalizedName);
            Assert.Equal("bleibt", Get<Merkmal>(named.ID).NonLocalizedName);
            Assert.Empty(Where<PIMString>(nameof(PIMString.IDStringSet), set));
            Assert.Empty(Where<PIMString>(nameof(PIMString.IDStringSet), named.StringSetID));
        }

        private static long MerkmalTypeMapLabel => de.BrileTia.PIM.Data.MerkmalTypeMap.Label;

        [Fact]
        public void ColorDataToColor_WritesTheRgbBytesAsColor()
        {
            // From the four data bytes the first three give "#12AB05"; the fourth byte, 0xFF, is
            // not part of the colour.
            var merkmal = new Merkmal { MerkmalTypeID = 9000, DataType = MerkmalDataType.Collection, Data = new byte[] { 0x12, 0xAB, 0x05, 0xFF } };
            merkmal.ID = Insert(merkmal);

            var run = Run("", "ColorDataToColor");

            Assert.True(run.ExitCode == 0, run.Output);
            var after = Get<Merkmal>(merkmal.ID);
            Assert.Equal("#12AB05", after.Colors);
            Assert.Null(after.DataType);
            Assert.Null(after.Data);
        }

        [Fact]
        public void BeschreibungenLoeschen_DeletesTheDescriptionsOfTheSupplierInTheLand()
        {
            var land = NewLand();
            var lieferant = new Lieferant { ShortCutIM32 = "BL" + suffix, Description = "Beschreibungen " + suffix };
            lieferant.ID = Insert(lieferant);
            // Only the string of the chosen land goes; the other land's string of the same set
            // stays.
            var set = NewStringSet((land.ID, "weg"), (land.ID + 100000, "bleibt"));
            var artikel = new Artikel { LieferantID = lieferant.ID, BeschreibungStringID = set, Name = "A" + suffix };
            artikel.ID = Insert(artikel);

            var run = RunInTerminal("BeschreibungenLöschen", new[] { "supplier=" + lieferant.ShortCutIM32 }, ("Suche Land/Sprache: \x1b[6n", land.Bezeichnung + "\r"), ("Auswahl", "\r"));

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains("1 Beschreibungen gefunden.", run.Output);
            Assert.Equal(new[] { "bleibt" }, Where<PIMString>(nameof(PIMString.IDStringSet), set).Select(s => s.Value));
        }

        [Fact]
        public void AllesFreigeben_ReleasesTheSupplierAndNotesTheUser()
        {
            var lieferant = new Lieferant { ShortCutIM32 = "AF" + suffix, Freigegeben = false };
            lieferant.ID = Insert(lieferant);

            var run = Run("", "Alles freigeben");

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains("Lieferant Freigaben geändert", run.Output);
            var after = Get<Lieferant>(lieferant.ID);
            Assert.True(after.Freigegeben);
            // The change is noted with the logged-in test user.
            Assert.Equal(user.ID, after.ChangedBy);
        }

        [Fact]
        public void IAddedInfoUserSetter_SetsTheUserWhereNoneIsNoted()
        {
            var without = new Merkmal { MerkmalTypeID = 9001, ShortCutIM32 = "ohne" };
            without.ID = Insert(without);
            var with = new Merkmal { MerkmalTypeID = 9001, ShortCutIM32 = "mit", AddedBy = 4711 };
            with.ID = Insert(with);

            var run = Run("", "IAddedInfoUserSetter");

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Equal(user.ID, Get<Merkmal>(without.ID).AddedBy);
            // An AddedBy already set is left as it is.
            Assert.Equal(4711, Get<Merkmal>(with.ID).AddedBy);
        }

        /// <summary>Of several Merkmale of one type the first one that is not empty stays; if all are empty, the first.</summary>
        [Fact]
        public void RemoveDuplicateMerkamle_KeepsTheFirstNonEmptyMerkmalOfEachType()
        {
            var type = new MerkmalType();
            type.ID = Insert(type);
            long NewMerkmal(string shortcut)
            {
                return Insert(new Merkmal { MerkmalTypeID = type.ID, ShortCutIM32 = shortcut });
            }
            var artikel = new Artikel { Name = "RD" + suffix };
            artikel.ID = Insert(artikel);
            // The empty Merkmal is linked first, yet the first non-empty one is kept.
            var empty = NewMerkmal(null);
            var first = NewMerkmal("X" + suffix);
            var second = NewMerkmal("Y" + suffix);
            foreach (var id in new[] { empty, first, second })
            {
                Insert(new ArtikelMerkmal { ForeignKey = artikel.ID, MerkmalID = id });
            }
            var variation = new ArtikelVariation { IDArtikel = artikel.ID };
            variation.ID = Insert(variation);
            var empty1 = NewMerkmal(null);
            // Null and "" both count as empty, so of two empty Merkmale the first stays.
            var empty2 = NewMerkmal("");
            Insert(new VariationsMerkmal { ForeignKey = variation.ID, MerkmalID = empty1 });
            Insert(new VariationsMerkmal { ForeignKey = variation.ID, MerkmalID = empty2 });

            var run = Run("", "RemoveDuplicateMerkamle");

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Equal(new[] { first }, Where<ArtikelMerkmal>(nameof(ArtikelMerkmal.ForeignKey), artikel.ID).Select(m => m.MerkmalID));
            Assert.Equal(new[] { empty1 }, Where<VariationsMerkmal>(nameof(VariationsMerkmal.ForeignKey), variation.ID).Select(m => m.MerkmalID));
            // now one Merkmal per type: nothing is a duplicate
            Assert.Equal(2, Regex.Matches(Run("", "RemoveDuplicateMerkamle").Output, "Keine doppelten Gefunen!").Count);
        }

        /// <summary>A StringSet used twice: the first user keeps it, the next gets a copy without the empty strings; an unused set goes.</summary>
        [Fact]
        public void PIMStringDelinker_GivesEachUserItsOwnStringSet()
        {
            // The empty string of land 2 must not appear in the copy.
            var set = NewStringSet((1, "Text " + suffix), (2, ""));
            var merkmal = new Merkmal { MerkmalTypeID = 9002, StringSetID = set };
            merkmal.ID = Insert(merkmal);
            var artikel = new Artikel { Name = "SD" + suffix, BeschreibungStringID = set };
            artikel.ID = Insert(artikel);
            var unused = NewStringSet((1, "frei"));

            var run = Run("", "PIMStringDelinker");

            Assert.True(run.ExitCode == 0, run.Output);
            // The Merkmal keeps the set. The Artikel gets the copy, while the original set keeps
            // both strings.
            Assert.Equal(set, Get<Merkmal>(merkmal.ID).StringSetID);
            var copy = Get<Artikel>(artikel.ID).BeschreibungStringID;
            Assert.NotEqual(set, copy);
            Assert.Equal(new[] { "Text " + suffix }, Where<PIMString>(nameof(PIMString.IDStringSet), copy).Select(s => s.Value));
            Assert.Equal(2, Where<PIMString>(nameof(PIMString.IDStringSet), set).Count);
            Assert.Null(Get<StringSet>(unused));
        }

        /// <summary>The import of a CSV row (after the WPF dialog): the GLN goes to the supplier with the short cut.</summary>
        [Fact]
        public void GLNImport_ImportsARowForTheSupplierWithTheShortCut()
        {
            var lieferant = new Lieferant { ShortCutIM32 = "GL" + suffix };
            lieferant.ID = Insert(lieferant);
            var gln = 4000000000000 + new Random().Next(1, int.MaxValue);
            var dialog = NewNested("de.BrileTia.PIM.Tools.GLNImport.GLNImportTool+Import");

            CallImportMappableRow(dialog, NewRow(dialog, ("GLNNummer", gln), ("LieferantKurztext", lieferant.ShortCutIM32)));

            Assert.Equal(new long?[] { lieferant.ID }, Where<GLN>(nameof(GLN.ID), gln).Select(g => g.LieferantID));
            // An unknown short cut raises ArgumentException; a different GLN keeps the first row
            // out of the way.
            Assert.Throws<ArgumentException>(() => CallImportMappableRow(dialog, NewRow(dialog, ("GLNNummer", gln + 1), ("LieferantKurztext", "fehlt" + suffix))));
        }

        /// <summary>The import of a CSV row (after the WPF dialog): each EAN is counted once, with the number of variations that have it.</summary>
        [Fact]
        public void AnreicherungDoppelteEANsFinder_CountsTheVariationsOfEachEan()
        {
            var ean = 2000000000000 + new Random().Next(1, int.MaxValue);
            Insert(new ArtikelVariation { GTIN = ean });
            Insert(new ArtikelVariation { GTIN = ean });
            var counts = new ConcurrentDictionary<long, int>();
            var dialog = NewNested("de.BrileTia.PIM.Tools.AnreicherungDoppelteEANsFinder.AnreicherungDoppelteEANsFinderTool+InputDialog", counts);

            CallImportMappableRow(dialog, NewRow(dialog, ("EAN", ean.ToString())));
            // A non-numeric EAN adds no entry and raises nothing.
            CallImportMappableRow(dialog, NewRow(dialog, ("EAN", "keine")));

            // One entry: the EAN, with 2 for its two variations.
            Assert.Equal(new[] { new KeyValuePair<long, int>(ean, 2) }, counts.ToArray());
        }
    }
}
