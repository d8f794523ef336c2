/*
 * Extends the variation record with two variation texts, an identifier, a lock flag, the date
 * Auslaufdatum and a feature count. Each setter stores its field and raises a change notice.
 * GenerateRating adds three checks on fields of the base class after the base checks. Fields looks
 * up the mapped column infos of three properties by name.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    public class ArtikelVariation : ArtikelVariationBase
    {
        private string _Variationstext1;
        private string _Variationstext2;
        private string _Variationskennung;
        private bool _Gesperrt;
        private DateTime? _Auslaufdatum;
        private int? _AnzahlMerkmale;

        [Mappable(MaxStringLength = 255)]
        public string Variationstext1
        {
            get { return _Variationstext1; }
            set
            {
                _Variationstext1 = value;
                RaisePropertyChanged(nameof(Variationstext1));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string Variationstext2
        {
            get { return _Variationstext2; }
            set
            {
                _Variationstext2 = value;
                RaisePropertyChanged(nameof(Variationstext2));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string Variationskennung
        {
            get { return _Variationskennung; }
            set
            {
                _Variationskennung = value;
                RaisePropertyChanged(nameof(Variationskennung));
            }
        }

        [Mappable]
        public bool Gesperrt
        {
            get { return _Gesperrt; }
            set
            {
                _Gesperrt = value;
                RaisePropertyChanged(nameof(Gesperrt));
            }
        }

        [Mappable]
        public DateTime? Auslaufdatum
        {
            get { return _Auslaufdatum; }
            set
            {
                _Auslaufdatum = value;
                RaisePropertyChanged(nameof(Auslaufdatum));
            }
        }

        /// <summary>
        /// AnzahlMerkmale carries Direction FromSQL and is null until something assigns it.
        /// </summary>
        [Mappable(Direction = MapDirection.FromSQL)]
        public int? AnzahlMerkmale
        {
            get { return _AnzahlMerkmale; }
            set
            {
                _AnzahlMerkmale = value;
                RaisePropertyChanged(nameof(AnzahlMerkmale));
            }
        }

        protected override void GenerateRating(ref int rating, ref int maxRating)
        {
            base.GenerateRating(ref rating, ref maxRating);
            // GTIN counts when it has any value, 0 included. SKU and Lieferantfarbe need non-blank
            // text. SKU2 and the texts of this class are not rated.
            Rate(GTIN.HasValue, ref rating, ref maxRating);
            Rate(!string.IsNullOrWhiteSpace(SKU), ref rating, ref maxRating);
            Rate(!string.IsNullOrWhiteSpace(Lieferantfarbe), ref rating, ref maxRating);
        }

        /// <summary>Die Spalten einzelner Eigenschaften (<c>Fields.GTIN.Name</c>).</summary>
        public static class Fields
        {
            /// <summary>
            /// GTIN and Lieferantfarbe are declared in ArtikelVariationBase but are looked up in
            /// the map of ArtikelVariation; each access repeats the lookup.
            /// </summary>
            public static MappableFieldInfo Auslaufdatum => GetMap<ArtikelVariation>().GetField(nameof(Auslaufdatum));
            public static MappableFieldInfo GTIN => GetMap<ArtikelVariation>().GetField(nameof(GTIN));
            public static MappableFieldInfo Lieferantfarbe => GetMap<ArtikelVariation>().GetField(nameof(Lieferantfarbe));
        }
    }
}
