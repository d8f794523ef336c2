using de.BrileTia.Core.Data;

namespace de.BrileTia.PIM.Objects
{
    public abstract partial class FileFormatInfos
    {
        /// <summary>
        /// Die Spalten eines Merkmals in einem Format: Kurztext und Langtext als Excel-Spalte ("A", "B", ... "AA").
        /// Stehen beide in derselben Spalte, ist es ein geteiltes Feld (Kurztext und Langtext durch ein Leerzeichen getrennt).
        /// </summary>
        public class MMInfo
        {
            /// <summary>Ein Merkmal, das in dem Format nicht vorkommt.</summary>
            public static MMInfo None => new MMInfo(null, null);

            public MMInfo(string kurztext, string langtext)
            {
                Kurztext = kurztext;
                Langtext = langtext;
            }

            /// <summary>Kurztext und Langtext in einer gemeinsamen Spalte.</summary>
            public MMInfo(string kurztextUndLangtext)
                : this(kurztextUndLangtext, kurztextUndLangtext)
            {
            }

            /// <summary>Excel-Spalte des Kurztextes, null wenn es keine gibt.</summary>
            public string Kurztext { get; }

            /// <summary>Excel-Spalte des Langtextes, null wenn es keine gibt.</summary>
            public string Langtext { get; }

            public int KurztextColumn => Kurztext == null ? NoColumn : Excel.ExcelColumnToArrayIndex(Kurztext);

            public int LangtextColumn => Langtext == null ? NoColumn : Excel.ExcelColumnToArrayIndex(Langtext);

            public bool IsSharedField => KurztextColumn != NoColumn && KurztextColumn == LangtextColumn;
        }
    }
}
