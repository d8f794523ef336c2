/*
 * Places each field of the Lanravel stock list by its Excel column letter and converts the letter
 * to an array index on every read. The twelve IM columns A to L are properties that only this
 * format has, and each carries a Description label. Starting at M come the inherited columns that
 * the enrichment fills, in one unbroken run up to the picture link at AF.
 */
using de.BrileTia.Core.Data;
using System.ComponentModel;

namespace de.BrileTia.PIM.Objects
{
    public abstract partial class FileFormatInfos
    {
        /// <summary>
        /// Bestandsliste von Lanravel aus dem IM32: die IM-Spalten der Liste (A bis L) und die EAN,
        /// dahinter die Spalten, die die Anreicherung füllt, jedes Merkmal mit Kurztext und Langtext in einer Spalte.
        /// </summary>
        public class LanravelBestand : FileFormatInfos
        {
            /// <summary>
            /// These IM properties are not overrides, so other formats do not have them. The
            /// Description text gives the heading shown for the column.
            /// </summary>
            [Description("Marke")]
            public int IMMarkeColumn => Excel.ExcelColumnToArrayIndex("A");

            [Description("Artikelkennzeichnung")]
            public int IMArtikelkennzeichnungColumn => Excel.ExcelColumnToArrayIndex("B");

            [Description("Artikelname")]
            public int IMArtikelnameColumn => Excel.ExcelColumnToArrayIndex("C");

            [Description("Preis")]
            public int IMPreisColumn => Excel.ExcelColumnToArrayIndex("D");

            [Description("Grundpreis")]
            public int IMGrundpreisColumn => Excel.ExcelColumnToArrayIndex("E");

            [Description("BLE-Farbe")]
            public int IMBLEFarbeColumn => Excel.ExcelColumnToArrayIndex("F");

            [Description("Farbe")]
            public int IMFarbeColumn => Excel.ExcelColumnToArrayIndex("G");

            [Description("Warengruppe")]
            public int IMWarengruppeColumn => Excel.ExcelColumnToArrayIndex("H");

            [Description("Warengruppenbezeichnung")]
            public int IMWarengruppenbezeichnungColumn => Excel.ExcelColumnToArrayIndex("I");

            [Description("Serie")]
            public int IMSerieColumn => Excel.ExcelColumnToArrayIndex("J");

            [Description("Farbe Suche I")]
            public int IMFarbeSucheIColumn => Excel.ExcelColumnToArrayIndex("K");

            [Description("Größe")]
            public int IMGroesseColumn => Excel.ExcelColumnToArrayIndex("L");

            /// <summary>
            /// EAN follows the twelve IM columns at M, and each later field moves on by one letter.
            /// </summary>
            public override int EANColumn => Excel.ExcelColumnToArrayIndex("M");
            public override int LieferantColumn => Excel.ExcelColumnToArrayIndex("N");
            public override int ProduktnameColumn => Excel.ExcelColumnToArrayIndex("O");
            public override int ArtikelBeschreibungColumn => Excel.ExcelColumnToArrayIndex("P");
            public override int ArtikelzusatzColumn => Excel.ExcelColumnToArrayIndex("Q");
            public override int GarantieColumn => Excel.ExcelColumnToArrayIndex("R");
            public override int GewichtColumn => Excel.ExcelColumnToArrayIndex("S");
            public override int LaptopfachColumn => Excel.ExcelColumnToArrayIndex("T");
            public override int MasseColumn => Excel.ExcelColumnToArrayIndex("U");
            /// <summary>
            /// MMInfo("V") passes V as both Kurztext and Langtext, so KurztextColumn equals
            /// LangtextColumn and IsSharedField is true. The seven features fill V to AB, one
            /// column each.
            /// </summary>
            public override MMInfo MM1HauptgruppeColumn => new MMInfo("V");
            public override MMInfo MM2WarengruppeColumn => new MMInfo("W");
            public override MMInfo MM3SerieColumn => new MMInfo("X");
            public override MMInfo MM4LabelColumn => new MMInfo("Y");
            public override MMInfo MM5MaterialColumn => new MMInfo("Z");
            public override MMInfo MM6FarbeColumn => new MMInfo("AA");
            public override MMInfo MM7GroesseColumn => new MMInfo("AB");
            /// <summary>
            /// After the seven feature columns, the remaining fields run from AC to AF without
            /// gaps. StoreGLN has no override in this class.
            /// </summary>
            public override int LieferantenfarbeColumn => Excel.ExcelColumnToArrayIndex("AC");
            public override int SKUColumn => Excel.ExcelColumnToArrayIndex("AD");
            public override int SKU2Column => Excel.ExcelColumnToArrayIndex("AE");
            public override int PictureLinkColumn => Excel.ExcelColumnToArrayIndex("AF");
        }
    }
}
