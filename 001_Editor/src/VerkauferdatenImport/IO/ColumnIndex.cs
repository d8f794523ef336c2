/*
 * Fixes the column layout of the imported sheet as indexes computed from Excel column letters.
 * Column B holds GTIN, C holds Zusatztext and D holds ArtikelName. Columns E to V hold nine KT/LT
 * pairs in order, and W holds LieferantenFarbe. Column A has no entry here. All values are
 * computed once, when the class is first used.
 */
using de.BrileTia.Core.Data;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport.IO
{
    public static class ColumnIndex
    {
        public static readonly int ArtikelName = Excel.ExcelColumnToArrayIndex("D");
        public static readonly int GTIN = Excel.ExcelColumnToArrayIndex("B");
        public static readonly int LieferantenFarbe = Excel.ExcelColumnToArrayIndex("W");
        /// <summary>
        /// Each pair puts KT before LT: E/F for pair 1, G/H for pair 2, up to U/V for pair 9. Pair
        /// n therefore starts 2·(n−1) letters after E, so pair 6 starts 10 letters on, at O.
        /// </summary>
        public static readonly int MM1HauptgruppeKT = Excel.ExcelColumnToArrayIndex("E");
        public static readonly int MM1HauptgruppeLT = Excel.ExcelColumnToArrayIndex("F");
        public static readonly int MM2WarengruppeKT = Excel.ExcelColumnToArrayIndex("G");
        public static readonly int MM2WarengruppeLT = Excel.ExcelColumnToArrayIndex("H");
        public static readonly int MM3KT = Excel.ExcelColumnToArrayIndex("I");
        public static readonly int MM3LT = Excel.ExcelColumnToArrayIndex("J");
        public static readonly int MM4KT = Excel.ExcelColumnToArrayIndex("K");
        public static readonly int MM4LT = Excel.ExcelColumnToArrayIndex("L");
        public static readonly int MM5KT = Excel.ExcelColumnToArrayIndex("M");
        public static readonly int MM5LT = Excel.ExcelColumnToArrayIndex("N");
        public static readonly int MM6FarbeKT = Excel.ExcelColumnToArrayIndex("O");
        public static readonly int MM6FarbeLT = Excel.ExcelColumnToArrayIndex("P");
        public static readonly int MM7GroesseKT = Excel.ExcelColumnToArrayIndex("Q");
        public static readonly int MM7GroesseLT = Excel.ExcelColumnToArrayIndex("R");
        public static readonly int MM8LieferantKT = Excel.ExcelColumnToArrayIndex("S");
        public static readonly int MM8LieferantLT = Excel.ExcelColumnToArrayIndex("T");
        public static readonly int MM9SaisonKT = Excel.ExcelColumnToArrayIndex("U");
        public static readonly int MM9SaisonLT = Excel.ExcelColumnToArrayIndex("V");
        /// <summary>
        /// Declared last but located at C, between GTIN and ArtikelName, so the field order here
        /// says nothing about the column order.
        /// </summary>
        public static readonly int Zusatztext = Excel.ExcelColumnToArrayIndex("C");
    }
}
