/*
 * Builds a query that lists each variation GTIN with its picture count, along with supplier and
 * article fields, optionally limited to one supplier and to GTINs without pictures. Prepare runs
 * first: it asks on the console for a supplier and a J/N answer, and sets the two properties that
 * GetSelectBuilder then reads. An inner grouped subquery counts pictures per variation ID. The
 * outer query joins that count back to the variation, article and supplier rows through the varID
 * alias.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.Export.ExportCommands
{
    class GTINsAnzahlBilderExport : ExportCommand
    {
        public GTINsAnzahlBilderExport() : base("GTIN mit Anzahl von Bildern")
        {
        }

        public Lieferant FilterLieferant { get; private set; }
        public bool NurGTINsOhneBilder { get; private set; }

        public override SelectBuilder GetSelectBuilder()
        {
            // This condition goes into the inner subquery, so only variations with a GTIN are
            // counted, and the supplier filter works through the Artikel table joined there.
            var where = new AndWhere { IsNull.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN)).IsNot() };
            if (FilterLieferant != null)
                where.Add(FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equal, FilterLieferant.ID));
            // having stays null unless the answer was J; with J, only groups whose picture count
            // equals 0 are kept.
            IWhereBuilder having = null;
            if (NurGTINsOhneBilder)
                having = new FieldValueComparer("Anzahl", Operator.Equal, 0);


            return new SelectBuilder()
            {
                Fields = new FieldCollection()
                {
                    Field.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), "GTIN"),
                    new Field("innerTable.Anzahl"),
                    FieldCollection.FromMappableObject<Lieferant>(nameof(Lieferant.ShortCutIM32), nameof(Lieferant.ShortCutIM64), nameof(Lieferant.Description)),
                    FieldCollection.FromMappableObject<Artikel>(nameof(Artikel.Name), nameof(Artikel.AlternativName)),
                    TableName.FromMappableObject<ArtikelVariation>()
                },
                From = new JoinBuilder
                {
                    Left = new SubqueryField
                    {
                        Select = new SelectBuilder()
                        {
                            Fields = new FieldCollection
                            {
                                Field.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.ID), "varID"),
                                Count.FromMappableObject<VariationPicture>(nameof(VariationPicture.ID), "Anzahl") 
                            },
                            From = new JoinBuilder
                            {
                                Left = JoinBuilder.FromMappableRelation<ArtikelVariation, VariationPicture>(Join.Left),
                                Join = Join.Left,
                                Right = TableName.FromMappableObject<Artikel>(),
                                On = FieldComparer.FromMappableRelation<Artikel, ArtikelVariation>()
                            },
                            Group = GroupBy.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.ID)), 
                            Where = where,
                            Having = having
                        },
                        Alias = "innerTable"
                    },
                    Join = Join.Left,
                    Right = new JoinBuilder
                    {
                        Left = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(),
                        Join = Join.Left,
                        Right = TableName.FromMappableObject<Lieferant>(),
                        On = FieldComparer.FromMappableRelation<Artikel, Lieferant>()
                    },
                    On = new FieldComparer()
                    {
                        Left = MappableObject.GetFieldByPropertyName<ArtikelVariation>(nameof(ArtikelVariation.ID), true),
                        Operator = Operator.Equal,
                        Right = "innerTable.varID"
                    }
                }
            };
        }

        public override bool Prepare(out string filename)
        {
            this.FilterLieferant = CommandLineHelper.SelectLieferant();
            if (FilterLieferant == null)
            {
                // The return value of base.Prepare is ignored here; only its filename is used.
                base.Prepare(out filename);
            }
            else
            {
                // For example, ShortCutIM32 "AB" and Description "Foo" give the filename "AB_Foo".
                filename = FilterLieferant.ShortCutIM32 + "_" + FilterLieferant.Description;
            }
            System.Console.Write("Nur GTINs OHNE Bilder? (J/N): ");
            // ConsoleKey.J matches both j and J, because ReadKey reports the key, not the
            // character.
            var key = System.Console.ReadKey().Key;
            switch (key)
            {
                case System.ConsoleKey.J:
                case System.ConsoleKey.N:
                    NurGTINsOhneBilder = key == System.ConsoleKey.J;
                    return true;
            }
            // Any key other than J or N makes Prepare return false.
            return false;
        }
    }
}
