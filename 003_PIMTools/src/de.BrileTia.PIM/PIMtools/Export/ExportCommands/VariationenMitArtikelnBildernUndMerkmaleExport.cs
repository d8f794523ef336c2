/*
 * Builds a wide export with one row per article variation, joined to its article and supplier, and
 * a picture count per variation. For each feature type it adds three columns: code, short text and
 * long text. For every row in the Land table it adds a description column and a care-note column.
 * Prepare runs first and may choose a supplier, which GetSelectBuilder adds as a where filter and
 * which also names the output file. GetSelectBuilder reads the Land table while it builds the
 * query, so the set of columns follows the rows stored there at that moment.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Objects;
using System;

namespace de.BrileTia.PIM.Tools.Export.ExportCommands
{
    internal class VariationenMitArtikelnBildernUndMerkmaleExport : ExportCommand
    {
        public VariationenMitArtikelnBildernUndMerkmaleExport() : base("Variationen mit allen Details")
        {
        }

        public Lieferant FilterLieferant { get; private set; }

        public override SelectBuilder GetSelectBuilder()
        {
            var sb = new SelectBuilder
            {
                Fields = new FieldCollection
                {
                    new Concat
                    {
                        // Concat joins supplier code and description, so "AB" and "Foo" become
                        // "AB-Foo" under the alias "Lieferant Name".
                        Field.FromMappableObject<Lieferant>(nameof(Lieferant.ShortCutIM32)),
                        new Text("-"),
                        Field.FromMappableObject<Lieferant>(nameof(Lieferant.Description))
                    }.Alias("Lieferant Name"),
                    ExportFieldCollection.FromMappableObject<LieferantBase>(),
                    ExportFieldCollection.FromMappableObject<ArtikelBase>(),
                    ExportFieldCollection.FromMappableObject<ArtikelVariationBase>(),
                    new SubqueryField
                    {
                        Select = new SelectBuilder
                        {
                            Fields = Count.All,
                            From = TableName.FromMappableObject<VariationPicture>(),
                            Where = FieldComparer.FromMappableObject<VariationPicture, ArtikelVariationBase>(nameof(VariationPicture.ForeignKey), Operator.Equal, nameof(ArtikelVariation.ID))
                        },
                        Alias = "Anzahl Variationsbilder"
                    }
                },
                From = new JoinBuilder
                {
                    Left = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(),
                    Join = Join.Left,
                    Right = TableName.FromMappableObject<Lieferant>(),
                    On = FieldComparer.FromMappableRelation<Artikel, Lieferant>()
                }
            };
            // Each call adds three columns, so these seven calls add 21. The first five take
            // article features through ArtikelMerkmal; size and colour take variation features
            // through VariationsMerkmal.
            AddAllMerkmalFormatsSelect<Artikel, ArtikelMerkmal>(sb, "Hauptgruppe", MERKMALTYPE.HG);
            AddAllMerkmalFormatsSelect<Artikel, ArtikelMerkmal>(sb, "Warengruppe", MERKMALTYPE.WG);
            AddAllMerkmalFormatsSelect<Artikel, ArtikelMerkmal>(sb, "Serie", MERKMALTYPE.LB);
            AddAllMerkmalFormatsSelect<Artikel, ArtikelMerkmal>(sb, "Label", MERKMALTYPE.LL);
            AddAllMerkmalFormatsSelect<Artikel, ArtikelMerkmal>(sb, "Material", MERKMALTYPE.MT);
            AddAllMerkmalFormatsSelect<ArtikelVariation, VariationsMerkmal>(sb, "Groesse", MERKMALTYPE.GR);
            AddAllMerkmalFormatsSelect<ArtikelVariation, VariationsMerkmal>(sb, "Farbe", MERKMALTYPE.FA);

            // The field collection is fetched once, and the callback appends two columns to it for
            // each Land row.
            var fields = sb.GetFieldsAsFieldsCollection();
            // This query runs against the database while the export query is still being built.
            ConnectionHandler.SqlExecuteMap<Land>(new SelectBuilder
            {
                Fields = TableName.FromMappableObject<Land>(),
                From = TableName.FromMappableObject<Land>()
            }, l =>
            {
                AddStringSelect<Artikel>(fields, l, "Beschreibung", nameof(Artikel.BeschreibungStringID));
                AddStringSelect<Artikel>(fields, l, "Pflegehinweis", nameof(Artikel.PflegeStringID));
                return true;
            });

            if (FilterLieferant != null)
            {
                // The supplier ID is combined with AND into the where clause; because suppliers
                // are left-joined, variations whose supplier does not match are filtered out.
                sb.GetWhereAsAnd().Add(FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.ID), Operator.Equal, FilterLieferant.ID));
            }

            return sb;
        }

        public override bool Prepare(out string filename)
        {
            // Reset first, so a supplier chosen in an earlier run does not carry over when the
            // answer is no.
            FilterLieferant = null;
            Console.WriteLine("Möchten Sie den Export für einen bestimmten Lieferanten ausführen? (J => Ja; Andere Taste => Nein");
            // ReadKey(true) does not echo the key; any key other than J falls back to base.Prepare
            // and returns its result.
            var key = Console.ReadKey(true);
            if (key.Key != ConsoleKey.J)
            {
                return base.Prepare(out filename);
            }
            FilterLieferant = CommandLineHelper.SelectLieferant();
            // If no supplier is chosen, Prepare behaves as if the answer was no.
            if (FilterLieferant == null)
            {
                return base.Prepare(out filename);
            }
            // The filename joins the supplier's K-format text and this command's Name, which the
            // constructor set to "Variationen mit allen Details".
            filename = FilterLieferant.ToString(MerkmalStringFormat.K) + "_" + this.Name;
            return true;
        }

        /// <summary>
        /// For name "Farbe" this adds the columns "Farbe", "Farbe Kurztext" and "Farbe Langtext",
        /// and it returns the same builder it received.
        /// </summary>
        private static SelectBuilder AddAllMerkmalFormatsSelect<T, THasMerkmal>(SelectBuilder sb, string name, MERKMALTYPE type) where T : IDObject where THasMerkmal : HasMerkmalBase
        {
            AddMerkmalSelect<T, THasMerkmal>(sb, name, type, MerkmalStringFormat.K);
            AddMerkmalSelect<T, THasMerkmal>(sb, name + " Kurztext", type, MerkmalStringFormat.KT);
            AddMerkmalSelect<T, THasMerkmal>(sb, name + " Langtext", type, MerkmalStringFormat.LT);
            return sb;
        }

        /// <summary>
        /// Adds a subquery column that selects one PIMString value for the given country whose
        /// IDStringSet equals the outer T property named by nameofIdProperty. Limit 1 keeps it a
        /// single value when several strings match. For example, prefix "Beschreibung", Bezeichnung
        /// "Deutschland" and Alpha2Code "DE" give the alias "Beschreibung Deutschland (DE)".
        /// </summary>
        private static void AddStringSelect<T>(FieldCollection fields, Land land, string prefix, string nameofIdProperty) where T : MappableObject
        {
            fields.Add(
                new SubqueryField
                {
                    Select = new SelectBuilder()
                    {
                        Fields = Field.FromMappableObject<PIMString>(nameof(PIMString.Value)),
                        From = TableName.FromMappableObject<PIMString>(),
                        Where = new AndWhere
                        {
                            FieldValueComparer.FromMappableObject<PIMString>(nameof(PIMString.IDLand), Operator.Equal, land.ID),
                            FieldComparer.FromMappableObject<T, PIMString>(nameofIdProperty, Operator.Equal, nameof(PIMString.IDStringSet))
                        },
                        Limit = new Limit(1),
                        OrderBy = OrderBy.FromMappableObject<PIMString>(nameof(PIMString.IDLand), SortDirection.Asc)
                    },
                    Alias = prefix + " " + land.Bezeichnung + " (" + land.Alpha2Code + ")"
                });
        }
    }
}
