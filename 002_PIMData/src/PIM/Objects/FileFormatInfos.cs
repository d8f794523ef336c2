using de.BrileTia.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>
    /// Beschreibt den Spaltenaufbau einer Anreicherungsdatei (CSV/Excel).
    /// Jede Eigenschaft vom Typ int ist der Index (0 = Spalte A) der Spalte eines Feldes,
    /// jede Eigenschaft vom Typ <see cref="MMInfo"/> die Spalten von Kurz- und Langtext eines Merkmals.
    /// Ein Format legt nur die Spalten fest, die es hat; alle anderen sind <see cref="NoColumn"/>.
    /// </summary>
    public abstract partial class FileFormatInfos
    {
        [LSName("PIM_ANREICHERUNG_NO_COLUMN")]
        [LSDescription("Die Spalte ist in dem Format nicht vorhanden.")]
        public const int NoColumn = -1;

        private static readonly FileFormatInfos[] _Infos = new FileFormatInfos[]
        {
            new Upload(),
            new LanravelBestand()
        };

        /// <summary>
        /// Das Ende der belegten Zellen einer Zeile: der Index der letzten belegten Spalte + 1.
        /// (Ein Feld, keine Eigenschaft: alle int-Eigenschaften eines Formats sind Spalten.)
        /// </summary>
        public readonly int IndexOfLastCell;

        protected FileFormatInfos()
        {
            IndexOfLastCell = GetColumns().Select(c => c.Column).DefaultIfEmpty(NoColumn).Max() + 1;
        }

        /// <summary>Alle Formate.</summary>
        public static IReadOnlyList<FileFormatInfos> Infos => _Infos;

        public string Name => GetName(GetType());

        [CFieldType(typeof(long))]
        [Description("EAN")]
        public virtual int EANColumn => NoColumn;

        [CFieldType(typeof(long))]
        [Description("Filial-GLN")]
        public virtual int StoreGLN => NoColumn;

        [Description("Lieferant")]
        public virtual int LieferantColumn => NoColumn;

        [Description("Produktname")]
        public virtual int ProduktnameColumn => NoColumn;

        [Description("Artikelbeschreibung")]
        public virtual int ArtikelBeschreibungColumn => NoColumn;

        [Description("Artikelzusatz")]
        public virtual int ArtikelzusatzColumn => NoColumn;

        [Description("Garantie")]
        public virtual int GarantieColumn => NoColumn;

        [Description("Gewicht")]
        public virtual int GewichtColumn => NoColumn;

        [Description("Laptopfach")]
        public virtual int LaptopfachColumn => NoColumn;

        [Description("Maße")]
        public virtual int MasseColumn => NoColumn;

        [Description("MM1 Hauptgruppe")]
        public virtual MMInfo MM1HauptgruppeColumn => MMInfo.None;

        [Description("MM2 Warengruppe")]
        public virtual MMInfo MM2WarengruppeColumn => MMInfo.None;

        [Description("MM3 Serie")]
        public virtual MMInfo MM3SerieColumn => MMInfo.None;

        [Description("MM4 Label")]
        public virtual MMInfo MM4LabelColumn => MMInfo.None;

        [Description("MM5 Material")]
        public virtual MMInfo MM5MaterialColumn => MMInfo.None;

        [Description("MM6 Farbe")]
        public virtual MMInfo MM6FarbeColumn => MMInfo.None;

        [Description("MM7 Größe")]
        public virtual MMInfo MM7GroesseColumn => MMInfo.None;

        [Description("Lieferantenfarbe")]
        public virtual int LieferantenfarbeColumn => NoColumn;

        [Description("SKU")]
        public virtual int SKUColumn => NoColumn;

        [Description("SKU2")]
        public virtual int SKU2Column => NoColumn;

        [Description("Bildlinks")]
        public virtual int PictureLinkColumn => NoColumn;

        /// <summary>Das Format mit dem Namen (Groß-/Kleinschreibung egal), null wenn es keines gibt.</summary>
        public static FileFormatInfos FindByName(string name)
        {
            return _Infos.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Die Bezeichnung eines Feldes (aus [Description], auch einer überschriebenen Eigenschaft), null wenn es keine hat.</summary>
        public static string GetFieldName(Type formatType, PropertyInfo prop)
        {
            var declared = formatType?.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public) ?? prop;
            return ((DescriptionAttribute)Attribute.GetCustomAttribute(declared, typeof(DescriptionAttribute), true))?.Description;
        }

        /// <summary>Der Name des Formats eines Typs.</summary>
        public static string GetName(Type formatType)
        {
            return formatType.Name;
        }

        /// <summary>Die Überschrift der Spalte (0 = A): die Bezeichnung des Feldes darin, null wenn keines darin steht.</summary>
        public string GetCellHeaderByArrayIndex(int index)
        {
            var headers = GetColumns().Where(c => c.Column == index).Select(c => c.Header).ToList();
            return headers.Count == 0 ? null : string.Join(", ", headers);
        }

        /// <summary>Die Bezeichnung eines Feldes dieses Formats, ohne [Description] der Name der Eigenschaft.</summary>
        public string GetFieldName(PropertyInfo prop)
        {
            return GetFieldName(GetType(), prop) ?? prop.Name;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>Alle belegten Spalten mit ihrer Überschrift, Merkmale mit "(Kurztext)", "(Langtext)" oder "(Kurztext + Langtext)".</summary>
        private IEnumerable<(int Column, string Header)> GetColumns()
        {
            foreach (var prop in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (prop.PropertyType == typeof(int))
                {
                    int column = (int)prop.GetValue(this);
                    if (column != NoColumn)
                    {
                        yield return (column, GetFieldName(prop));
                    }
                }
                else if (prop.PropertyType == typeof(MMInfo))
                {
                    var mm = (MMInfo)prop.GetValue(this);
                    if (mm == null)
                    {
                        continue;
                    }
                    if (mm.IsSharedField)
                    {
                        yield return (mm.KurztextColumn, GetFieldName(prop) + " (" + nameof(MMInfo.Kurztext) + " + " + nameof(MMInfo.Langtext) + ")");
                        continue;
                    }
                    if (mm.KurztextColumn != NoColumn)
                    {
                        yield return (mm.KurztextColumn, GetFieldName(prop) + " (" + nameof(MMInfo.Kurztext) + ")");
                    }
                    if (mm.LangtextColumn != NoColumn)
                    {
                        yield return (mm.LangtextColumn, GetFieldName(prop) + " (" + nameof(MMInfo.Langtext) + ")");
                    }
                }
            }
        }
    }
}
