/*
 * Lists the upload layout's column letters from A to AB in field order, each turned into an array
 * index on every read. Unlike LanravelBestand, it sets StoreGLN, at B, and has no IM columns, so
 * EAN starts at A.
 */
using de.BrileTia.Core.Data;

namespace de.BrileTia.PIM.Objects
{
    public abstract partial class FileFormatInfos
    {
        /// <summary>
        /// Das Upload-Format des PIM (Vorgabe der Anreicherungskonfigurationen):
        /// alle Felder in ihrer Reihenfolge ab Spalte A, jedes Merkmal mit Kurztext und Langtext in zwei Spalten.
        /// </summary>
        public class Upload : FileFormatInfos
        {
            public override int EANColumn => Excel.ExcelColumnToArrayIndex("A");
            public override int StoreGLN => Excel.ExcelColumnToArrayIndex("B");
            public override int LieferantColumn => Excel.ExcelColumnToArrayIndex("C");
            public override int ProduktnameColumn => Excel.ExcelColumnToArrayIndex("D");
            public override int ArtikelBeschreibungColumn => Excel.ExcelColumnToArrayIndex("E");
            public override int ArtikelzusatzColumn => Excel.ExcelColumnToArrayIndex("F");
            public override int GarantieColumn => Excel.ExcelColumnToArrayIndex("G");
            public override int GewichtColumn => Excel.ExcelColumnToArrayIndex("H");
            public override int LaptopfachColumn => Excel.ExcelColumnToArrayIndex("I");
            public override int MasseColumn => Excel.ExcelColumnToArrayIndex("J");
            /// <summary>
            /// Two different letters, K and L, give different KurztextColumn and LangtextColumn
            /// values, so IsSharedField is false. The seven features take K to X, two columns each.
            /// </summary>
            public override MMInfo MM1HauptgruppeColumn => new MMInfo("K", "L");
            public override MMInfo MM2WarengruppeColumn => new MMInfo("M", "N");
            public override MMInfo MM3SerieColumn => new MMInfo("O", "P");
            public override MMInfo MM4LabelColumn => new MMInfo("Q", "R");
            public override MMInfo MM5MaterialColumn => new MMInfo("S", "T");
            public override MMInfo MM6FarbeColumn => new MMInfo("U", "V");
            public override MMInfo MM7GroesseColumn => new MMInfo("W", "X");
            /// <summary>
            /// Because every feature takes two columns, Lieferantenfarbe lands at Y and
            /// PictureLinkColumn ends the layout at AB.
            /// </summary>
            public override int LieferantenfarbeColumn => Excel.ExcelColumnToArrayIndex("Y");
            public override int SKUColumn => Excel.ExcelColumnToArrayIndex("Z");
            public override int SKU2Column => Excel.ExcelColumnToArrayIndex("AA");
            public override int PictureLinkColumn => Excel.ExcelColumnToArrayIndex("AB");
        }
    }
}
