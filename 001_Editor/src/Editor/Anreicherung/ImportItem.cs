/*
 * Holds one CSV data row for a GTIN together with the article, variation, supplier and feature
 * objects that are filled from it. The row is split on ';' once, in the constructor.
 * TryGetValueFromRow reads a cell by column index and converts it, falling back to a default for
 * index -1, a missing cell or a failed conversion. TrySetMerkmalFromRow copies the short-text and
 * long-text columns into a feature. Every object property creates a fresh value when read while
 * empty, so getters never return null.
 */
using System;
using System.Collections.Generic;
using de.BrileTia.Core;
using de.BrileTia.Core.IO;
using de.BrileTia.Core.UI;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Objects;


namespace de.BrileTia.PIM.Editor.Anreicherung
{
    public class ImportItem : NotifyBase
    {
        private Artikel _Artikel;

        private Merkmal _Farbe;

        private Merkmal _Groesse;
        private Merkmal _Hauptgruppe;
        private Merkmal _Label;

        private LieferantBase _Lieferant;
        private Merkmal _Material;

        private Merkmal _Serie;

        private ArtikelVariation _Variation;
        private Merkmal _Warengruppe;

        /// <summary>
        /// GTIN, Format and Row are fixed here and cannot change afterwards.
        /// </summary>
        public ImportItem(long gTIN, FileFormatInfos format, string daten)
        {
            this.GTIN = gTIN;
            this.Format = format;
            this.Row = CSVUtility.SplitCSV(daten, ';');
        }

        public Artikel Artikel
        {
            get => _Artikel ?? (_Artikel = new Artikel());
            set
            {
                _Artikel = value;
                RaisePropertyChanged(nameof(Artikel));
            }
        }

        public Merkmal Farbe
        {
            // Each feature property lazily creates an empty feature typed by the settings'
            // assignment for its MERKMALTYPE. Assigning null makes the next read create a new one.
            get => _Farbe ?? (_Farbe = GetEmptyMMWithTypeID(MERKMALTYPE.FARBE));
            set
            {
                _Farbe = value;
                RaisePropertyChanged(nameof(Farbe));
            }
        }

        public FileFormatInfos Format { get; }

        public Merkmal Groesse
        {
            get => _Groesse ?? (_Groesse = GetEmptyMMWithTypeID(MERKMALTYPE.GROESSE));
            set
            {
                _Groesse = value;
                RaisePropertyChanged(nameof(Groesse));
            }
        }

        public long GTIN { get; }

        public Merkmal Hauptgruppe
        {
            get => _Hauptgruppe ?? (_Hauptgruppe = GetEmptyMMWithTypeID(MERKMALTYPE.HAUPTGRUPPE));
            set
            {
                _Hauptgruppe = value;
                RaisePropertyChanged(nameof(Hauptgruppe));
            }
        }

        public Merkmal Label
        {
            get => _Label ?? (_Label = GetEmptyMMWithTypeID(MERKMALTYPE.LABEL));
            set
            {
                _Label = value;
                RaisePropertyChanged(nameof(Label));
            }
        }

        public LieferantBase Lieferant
        {
            get => _Lieferant ?? (_Lieferant = new LieferantBase());
            set
            {
                _Lieferant = value;
                RaisePropertyChanged(nameof(Lieferant));
            }
        }

        public Merkmal Material
        {
            get => _Material ?? (_Material = GetEmptyMMWithTypeID(MERKMALTYPE.MATERIAL));
            set
            {
                _Material = value;
                RaisePropertyChanged(nameof(Material));
            }
        }

        public List<string> Row { get; }

        public Merkmal Serie
        {
            get => _Serie ?? (_Serie = GetEmptyMMWithTypeID(MERKMALTYPE.SERIE));
            set
            {
                _Serie = value;
                RaisePropertyChanged(nameof(Serie));
            }
        }

        public ArtikelVariation Variation
        {
            // A new variation is created already carrying this item's GTIN.
            get => _Variation ?? (_Variation = new ArtikelVariation {GTIN = GTIN});
            set
            {
                _Variation = value;
                // An assigned variation has its GTIN overwritten with this item's GTIN, written
                // through its ArtikelVariationBase view, so the variation and the item never
                // disagree.
                if (_Variation != null) ((ArtikelVariationBase)_Variation).GTIN = GTIN;

                RaisePropertyChanged(nameof(Variation));
            }
        }

        public Merkmal Warengruppe
        {
            get => _Warengruppe ?? (_Warengruppe = GetEmptyMMWithTypeID(MERKMALTYPE.WARENGRUPPE));
            set
            {
                _Warengruppe = value;
                RaisePropertyChanged(nameof(Warengruppe));
            }
        }

        /// <summary>
        /// Falls back to default(T), for example null for string or 0 for int.
        /// </summary>
        public T TryGetValueFromRow<T>(int excelCol)
        {
            return TryGetValueFromRow(excelCol, default(T));
        }

        public T TryGetValueFromRow<T>(int excelCol, T defaultValue)
        {
            // -1 marks a column the format does not have, so no lookup is made.
            if (excelCol == -1) return defaultValue;

            // Fails for an index outside the row; for example, column 7 of a five-cell row returns
            // the default.
            if (!Row.TryGet(excelCol, out var value)) return defaultValue;

            // A conversion error is swallowed and replaced by the default rather than stopping the
            // import.
            try
            {
                return value.ChangeType<T>();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void TrySetMerkmalFromRow(MerkmalBase mm,FileFormatInfos.MMInfo info)
        {
            TrySetMerkmalFromRow(mm, info.KurztextColumn , info.LangtextColumn);
        }

        /// <summary>
        /// A missing column writes null into the short code or name, overwriting any earlier value.
        /// </summary>
        public void TrySetMerkmalFromRow(MerkmalBase mm, int ktcol, int ltCol)
        {
            mm.ShortCutIM32 = TryGetValueFromRow<string>(ktcol);
            mm.NonLocalizedName = TryGetValueFromRow<string>(ltCol);
        }

        /// <summary>
        /// Reads the assignment from App.CurrentSettings at each lazy creation, and uses 0 when it
        /// has no TypeID.
        /// </summary>
        private static Merkmal GetEmptyMMWithTypeID(MERKMALTYPE type)
        {
            return new Merkmal
            {
                MerkmalTypeID = App.CurrentSettings.GetMerkmalZuweisung(type).TypeID ?? 0
            };
        }
    }
}
