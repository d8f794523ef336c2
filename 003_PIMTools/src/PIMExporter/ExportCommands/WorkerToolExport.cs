/*
 * Builds the supplier-filtered export query over articles and their variations. Prepare must run
 * first: it asks on the console for a supplier, stores it in FilterLieferant and derives the
 * output file name, returning false with a null name when none is chosen. GetSelectBuilder then
 * joins articles, their variations and the supplier, filters on that supplier's ID, and assembles
 * the column list, mixing database fields with constant or empty placeholder columns.
 */
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools;
using System;
using System.Collections.Generic;

namespace de.BrileTia.PIM.Tools.Export.ExportCommands
{
    class WorkerToolExport : ExportCommand
    {
        public WorkerToolExport() : base("WorkerTool")
        { }

        /// <summary>
        /// Set only by Prepare. GetSelectBuilder dereferences it, so calling that method first, or
        /// after a failed Prepare, throws a NullReferenceException.
        /// </summary>
        public Lieferant FilterLieferant { get; private set; }

        public override SelectBuilder GetSelectBuilder()
        {
            FieldCollection FIELDS = new FieldCollection();
            SelectBuilder selectBuilder = new SelectBuilder() { Fields = FIELDS, From = new JoinBuilder()
            {
                Left = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(Join.InnerJoin),
                Join = Join.InnerJoin,
                Right = TableName.FromMappableObject<Lieferant>(),
                On = FieldComparer.FromMappableRelation<Artikel, Lieferant>()
            }};
            selectBuilder.GetWhereAsAnd().Add(FieldValueComparer.FromMappableObject<Lieferant>(Lieferant.Fields.ID.Name, Operator.Equals, FilterLieferant.ID));

            // ValueField columns carry a constant on every row: 0 for Geaendert, and null for
            // columns that only supply an empty header. Artikelname concatenates the supplier
            // short code, an underscore and the article name; for example, short code AB and name
            // Shirt give AB_Shirt.
            FIELDS.AddRange(new ValueField(0, "Geaendert"), new ValueField(null, "Infoman Artikelnummer"), Field.FromMappableObject<Lieferant>(Lieferant.Fields.ShortCutIM32.Name, "LieferantKurz"), Field.FromMappableObject<Lieferant>(Lieferant.Fields.Description.Name, "LieferantLang"),
                    new Concat() { Field.FromMappableObject<Lieferant>(Lieferant.Fields.ShortCutIM32.Name), new Text("_"), Field.FromMappableObject<Artikel>(Artikel.Fields.Name.Name) }.Alias("Artikelname"), Field.FromMappableObject<Artikel>(Artikel.Fields.Zusatztext.Name, "Zusatztext"));

            // The seven feature types first appear as Kurz columns in Original format. The same
            // types are added again further down under their plain names in DescriptionWithID
            // format.
            AddMerkmalSelect<Artikel, ArtikelMerkmal>(selectBuilder, "HauptgruppeKurz", MERKMALTYPE.HAUPTGRUPPE, MerkmalStringFormat.Original);
            AddMerkmalSelect<Artikel, ArtikelMerkmal>(selectBuilder, "WarengruppeKurz", MERKMALTYPE.WARENGRUPPE, MerkmalStringFormat.Original);
            AddMerkmalSelect<Artikel, ArtikelMerkmal>(selectBuilder, "SerieKurz", MERKMALTYPE.SERIE, MerkmalStringFormat.Original);
            AddMerkmalSelect<Artikel, ArtikelMerkmal>(selectBuilder, "LabelKurz", MERKMALTYPE.LABEL, MerkmalStringFormat.Original);
            AddMerkmalSelect<Artikel, ArtikelMerkmal>(selectBuilder, "MaterialKurz", MERKMALTYPE.MATERIAL, MerkmalStringFormat.Original);
            AddMerkmalSelect<ArtikelVariation, VariationsMerkmal>(selectBuilder, "FarbeKurz", MERKMALTYPE.FARBE, MerkmalStringFormat.Original);
            AddMerkmalSelect<ArtikelVariation, VariationsMerkmal>(selectBuilder, "GroesseKurz", MERKMALTYPE.GROESSE, MerkmalStringFormat.Original);


            // EK and VK are exported as EK-Artikel and SVK-Artikel, while the EK2 and SVK2 columns
            // stay empty. Auslaufdatum is formatted with a day.month.four-digit-year pattern.
            FIELDS.AddRange(Field.FromMappableObject<ArtikelVariation>(ArtikelVariation.Fields.Lieferantfarbe.Name, "Lieferantfarbe"), Field.FromMappableObject<ArtikelVariation>(ArtikelVariation.Fields.GTIN.Name, "EANCODE"),
                    new ValueField(null, "Gepflegt"), Field.FromMappableObject<Artikel>(Artikel.Fields.EK.Name, "EK-Artikel"), Field.FromMappableObject<Artikel>(Artikel.Fields.VK.Name, "SVK-Artikel"),
                    new ValueField(null, "EK2-Artikel"), new ValueField(null, "SVK2-Artikel"), DateFormat.FromMappableObject<ArtikelVariation>(ArtikelVariation.Fields.Auslaufdatum.Name, "%d.%m.%Y", "Auslaufdatum"));

            AddMerkmalSelect<Artikel, ArtikelMerkmal>(selectBuilder, "Hauptgruppe", MERKMALTYPE.HAUPTGRUPPE, MerkmalStringFormat.DescriptionWithID);
            AddMerkmalSelect<Artikel, ArtikelMerkmal>(selectBuilder, "Warengruppe", MERKMALTYPE.WARENGRUPPE, MerkmalStringFormat.DescriptionWithID);
            AddMerkmalSelect<Artikel, ArtikelMerkmal>(selectBuilder, "Serie", MERKMALTYPE.SERIE, MerkmalStringFormat.DescriptionWithID);
            AddMerkmalSelect<Artikel, ArtikelMerkmal>(selectBuilder, "Label", MERKMALTYPE.LABEL, MerkmalStringFormat.DescriptionWithID);
            AddMerkmalSelect<Artikel, ArtikelMerkmal>(selectBuilder, "Material", MERKMALTYPE.MATERIAL, MerkmalStringFormat.DescriptionWithID);
            AddMerkmalSelect<ArtikelVariation, VariationsMerkmal>(selectBuilder, "Farbe", MERKMALTYPE.FARBE, MerkmalStringFormat.DescriptionWithID);
            AddMerkmalSelect<ArtikelVariation, VariationsMerkmal>(selectBuilder, "Grösse", MERKMALTYPE.GROESSE, MerkmalStringFormat.DescriptionWithID);

            // Appends 100 empty price columns, F000 (EUR) through F099 (EUR). PadLeft pads the
            // index to three digits, so i = 7 gives F007.
            for (int i = 0; i < 100; i++)
            {
                FIELDS.Add(new ValueField(null, "F" + i.ToString().PadLeft(3, '0') + " (EUR)"));
            }

            return selectBuilder;
        }

        public override bool Prepare(out string filename)
        {
            // Console selection; a null result means no supplier was chosen, and returning false
            // aborts the export.
            FilterLieferant = CommandLineHelper.SelectLieferant();
            if (FilterLieferant == null)
            {
                filename = null;
                return false;
            }
            // Example: short code AB and description Shop give AB_PIM_Shop_AVCF. No file extension
            // is added here.
            filename = FilterLieferant.ShortCutIM32 + "_PIM_" + FilterLieferant.Description + "_AVCF";
            return true;
        }
    }
}
