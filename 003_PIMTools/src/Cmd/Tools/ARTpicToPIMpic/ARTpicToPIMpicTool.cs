/*
 * Attaches picture files to the articles of one supplier chosen at the console. Each file found
 * under the source directory is keyed by the part of its name before the first underscore. That
 * key is looked up among the supplier's articles as the name, the alternative name or an SKU
 * prefix, and the first variation GTIN found becomes the upload target. The rest of the name
 * travels along as metadata, and files with no GTIN are skipped.
 */
using de.BrileTia.Core;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System;
using System.IO;

namespace de.BrileTia.PIM.Tools.ARTpicToPIMpic
{
    class ARTpicToPIMpicTool : ToPIMpicToolBase
    {
        public Lieferant Lieferant { get; private set; }

        public override string Name { get { return "ARTpicToPIMpic"; } }

        public override bool RequiresDBConnection
        {
            get
            {
                return true;
            }
        }

        protected override bool BeforeImport()
        {
            // Returns false when no supplier is chosen; GetFirstGTINFromArtName reads
            // Lieferant.ID, so it relies on this step having set one.
            Lieferant = CommandLineHelper.SelectLieferant();
            return Lieferant != null;
        }

        protected override void OnImport(string sourceDir)
        {
            ImportDir(sourceDir, SearchOption.AllDirectories, ImportFile);
        }

        /// <summary>
        /// Sucht in ArtikelVariation nach dem Artikelnamen in SKU.
        /// </summary>
        private long? GetFirstGTINFromArtName(string artName)
        {
            // Backslash is escaped first so the escapes added for % and _ are not doubled. The
            // trailing \_% then requires the SKU to begin with the key plus a literal underscore.
            // Example: A%B becomes A\%B\_%, which matches A%B_red but not A%Bred.
            string skuPattern = artName.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "\\_%";
            // No sort order is set, so when several variations match, the GTIN returned is
            // whichever row the database yields first; with no row the scalar comes back null.
            SelectBuilder b = new SelectBuilder()
            {
                Fields = Field.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), true),
                From = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(),
                Where = new AndWhere()
                {
                    new OrWhere()
                    {
                        FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.Name), Operator.Equal, artName, true),
                        FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.AlternativName), Operator.Equal, artName, true),
                        Like.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.SKU), skuPattern, true),
                        Like.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.SKU2) , skuPattern,  true)
                    },
                    FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equal, Lieferant.ID, true),
                    IsNull.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), false, true).IsNot()
                },
                Limit = new Limit(1),
            };

            return de.BrileTia.Data.ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteScalar<long?>(b);
        }

        private void ImportFile(string file)
        {
            string fileName = Path.GetFileNameWithoutExtension(file);
            string lieferantArtName;
            // Example: 4711_front.jpg gives the key 4711 and the metadata front. A name without an
            // underscore, or one starting with it such as _x, is used whole and gets no metadata.
            int delimiterIndex = fileName.IndexOf('_');
            if (delimiterIndex > 0)
            {
                lieferantArtName = fileName.Substring(0, delimiterIndex);
            }
            else
            {
                lieferantArtName = fileName;
            }
            long? firstGTIN = GetFirstGTINFromArtName(lieferantArtName);
            if (firstGTIN == null)
            {
                //Wenn keine VariationsGTIN vorhanden ist, dann wird die Datei übersprungen.
                return;
            }
            string metaData = null;
            if (delimiterIndex > 0)
            {
                metaData = fileName.Substring(delimiterIndex + 1);
            }
            UploadFile(firstGTIN.Value, metaData, file);
        }
    }
}
