/*
 * Holds the full article record on top of the name, extra text and supplier from ArtikelBase:
 * dimensions, texts, prices, flags and string-set references. Each of these is a mapped property
 * whose setter stores the field and raises a change notice under its own name. Prices are kept as
 * whole cents in EK and VK. EKDouble and VKDouble read and write euros through those same
 * properties, so a change on either side notifies both names. GenerateRating adds seven
 * completeness checks after those of the base classes. The nested Fields class looks up the mapped
 * column infos of four properties by name.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    public class Artikel : ArtikelBase
    {
        private string _Abmessungen;
        private string _AlternativName;
        private string _Artikelkennung;
        private string _BeschreibungString;
        /// <summary>
        /// _BeschreibungStringID is a plain long while _PflegeStringID is long?, so the description
        /// reference is 0 before any assignment, never null.
        /// </summary>
        private long _BeschreibungStringID;
        private int? _Breite;
        /// <summary>
        /// _EK and _VK hold amounts in cents; EKDouble and VKDouble convert them to euros.
        /// </summary>
        private int _EK;
        private int? _Garantie;
        private Gender _Gender;
        private bool _Gesperrt;
        private double? _Gewicht;
        private string _GroesseLaptopFach;
        private string _Herstellungsland;
        private int? _Hoehe;
        private string _Materialien;
        private long? _PflegeStringID;
        private int? _Tiefe;
        private int? _Tiefe2;
        private int _VK;
        private double? _Volumen;
        private double? _Volumen2;
        private string _Zolltarifnummer;

        /// <summary>
        /// Like every setter in this class, it raises the notice on each assignment, even when the
        /// value is unchanged.
        /// </summary>
        [Mappable(MaxStringLength = 255)]
        public string Abmessungen
        {
            get { return _Abmessungen; }
            set
            {
                _Abmessungen = value;
                RaisePropertyChanged(nameof(Abmessungen));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string AlternativName
        {
            get { return _AlternativName; }
            set
            {
                _AlternativName = value;
                RaisePropertyChanged(nameof(AlternativName));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string Artikelkennung
        {
            get { return _Artikelkennung; }
            set
            {
                _Artikelkennung = value;
                RaisePropertyChanged(nameof(Artikelkennung));
            }
        }

        /// <summary>
        /// The text carries Direction FromSQL, unlike the plainly mapped BeschreibungStringID next
        /// to it. CArrayLength gives it a length of 4096, where the shorter texts only have
        /// MaxStringLength 255. A non-blank value counts in GenerateRating.
        /// </summary>
        [Mappable(Direction = MapDirection.FromSQL)]
        [CArrayLength(4096)]
        public string BeschreibungString
        {
            get { return _BeschreibungString; }
            set
            {
                _BeschreibungString = value;
                RaisePropertyChanged(nameof(BeschreibungString));
            }
        }

        [Mappable]
        public long BeschreibungStringID
        {
            get { return _BeschreibungStringID; }
            set
            {
                _BeschreibungStringID = value;
                RaisePropertyChanged(nameof(BeschreibungStringID));
            }
        }

        /// <summary>
        /// Null means no value was given. Breite, Hoehe, Tiefe and Tiefe2 play no part in the
        /// rating.
        /// </summary>
        [Mappable]
        public int? Breite
        {
            get { return _Breite; }
            set
            {
                _Breite = value;
                RaisePropertyChanged(nameof(Breite));
            }
        }

        /// <summary>
        /// Amount in cents; 0 or below does not count as filled in GenerateRating.
        /// </summary>
        [Mappable]
        public int EK
        {
            get { return _EK; }
            set
            {
                _EK = value;
                RaisePropertyChanged(nameof(EK));
                // EKDouble has no field of its own, so its notice has to be raised here; without
                // it, anything bound to the euro value would keep showing the old price.
                RaisePropertyChanged(nameof(EKDouble));
            }
        }

        [Mappable]
        public int? Garantie
        {
            get { return _Garantie; }
            set
            {
                _Garantie = value;
                RaisePropertyChanged(nameof(Garantie));
            }
        }

        [Mappable]
        public Gender Gender
        {
            get { return _Gender; }
            set
            {
                _Gender = value;
                RaisePropertyChanged(nameof(Gender));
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

        /// <summary>
        /// Any value, 0.0 included, counts as present in the rating; only null does not.
        /// </summary>
        [Mappable]
        public double? Gewicht
        {
            get { return _Gewicht; }
            set
            {
                _Gewicht = value;
                RaisePropertyChanged(nameof(Gewicht));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string GroesseLaptopFach
        {
            get { return _GroesseLaptopFach; }
            set
            {
                _GroesseLaptopFach = value;
                RaisePropertyChanged(nameof(GroesseLaptopFach));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string Herstellungsland
        {
            get { return _Herstellungsland; }
            set
            {
                _Herstellungsland = value;
                RaisePropertyChanged(nameof(Herstellungsland));
            }
        }

        [Mappable]
        public int? Hoehe
        {
            get { return _Hoehe; }
            set
            {
                _Hoehe = value;
                RaisePropertyChanged(nameof(Hoehe));
            }
        }

        /// <summary>
        /// Mapped without a direction, unlike BeschreibungString, but with the same C array length
        /// of 4096.
        /// </summary>
        [Mappable]
        [CArrayLength(4096)]
        public string Materialien
        {
            get { return _Materialien; }
            set
            {
                _Materialien = value;
                RaisePropertyChanged(nameof(Materialien));
            }
        }

        [Mappable]
        public virtual long? PflegeStringID
        {
            get { return _PflegeStringID; }
            set
            {
                _PflegeStringID = value;
                RaisePropertyChanged(nameof(PflegeStringID));
            }
        }

        [Mappable]
        public int? Tiefe
        {
            get { return _Tiefe; }
            set
            {
                _Tiefe = value;
                RaisePropertyChanged(nameof(Tiefe));
            }
        }

        [Mappable]
        public int? Tiefe2
        {
            get { return _Tiefe2; }
            set
            {
                _Tiefe2 = value;
                RaisePropertyChanged(nameof(Tiefe2));
            }
        }

        [Mappable]
        public int VK
        {
            get { return _VK; }
            set
            {
                _VK = value;
                RaisePropertyChanged(nameof(VK));
                // Same reason as for EK: VKDouble is derived from VK and has no notice of its own.
                RaisePropertyChanged(nameof(VKDouble));
            }
        }

        [Mappable]
        public double? Volumen
        {
            get { return _Volumen; }
            set
            {
                _Volumen = value;
                RaisePropertyChanged(nameof(Volumen));
            }
        }

        [Mappable]
        public double? Volumen2
        {
            get { return _Volumen2; }
            set
            {
                _Volumen2 = value;
                RaisePropertyChanged(nameof(Volumen2));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string Zolltarifnummer
        {
            get { return _Zolltarifnummer; }
            set
            {
                _Zolltarifnummer = value;
                RaisePropertyChanged(nameof(Zolltarifnummer));
            }
        }

        /// <summary>EK in Euro (<see cref="EK"/> ist in Cent).</summary>
        public double EKDouble
        {
            // Example: EK 1999 gives 19.99. Dividing by 100d keeps the cents, where integer
            // division would give 19.
            get { return EK / 100d; }
            // The Math.Round before the cast matters. 19.99 * 100 is 1998.9999999999998 as a
            // double, which a bare cast would cut to 1998; rounding gives 1999. Midpoints round to
            // even, so 0.125 euro becomes 12 cents. Assigning through EK raises both notices.
            set { EK = (int)Math.Round(value * 100); }
        }

        /// <summary>VK in Euro (<see cref="VK"/> ist in Cent).</summary>
        public double VKDouble
        {
            get { return VK / 100d; }
            set { VK = (int)Math.Round(value * 100); }
        }

        protected override void GenerateRating(ref int rating, ref int maxRating)
        {
            // The base checks run first. Each Rate call then receives one condition together with
            // the running rating and maxRating.
            base.GenerateRating(ref rating, ref maxRating);
            // IsNullOrWhiteSpace makes a text of only spaces count as missing, the same as null or
            // empty.
            Rate(!string.IsNullOrWhiteSpace(Name), ref rating, ref maxRating);
            Rate(!string.IsNullOrWhiteSpace(Zusatztext), ref rating, ref maxRating);
            Rate(!string.IsNullOrWhiteSpace(BeschreibungString), ref rating, ref maxRating);
            // Prices count only above 0, so an article with EK 0 rates lower even though it has a
            // stored value.
            Rate(EK > 0, ref rating, ref maxRating);
            Rate(VK > 0, ref rating, ref maxRating);
            Rate(Gewicht.HasValue, ref rating, ref maxRating);
            Rate(!string.IsNullOrWhiteSpace(Materialien), ref rating, ref maxRating);
        }

        /// <summary>Die Spalten einzelner Eigenschaften (<c>Fields.Name.Name</c>).</summary>
        public static class Fields
        {
            /// <summary>
            /// Each access runs GetMap and GetField again; nothing is cached here.
            /// </summary>
            public static MappableFieldInfo EK => GetMap<Artikel>().GetField(nameof(EK));
            /// <summary>
            /// Name and Zusatztext are declared on ArtikelBase but are looked up in the map of
            /// Artikel.
            /// </summary>
            public static MappableFieldInfo Name => GetMap<Artikel>().GetField(nameof(Name));
            public static MappableFieldInfo VK => GetMap<Artikel>().GetField(nameof(VK));
            public static MappableFieldInfo Zusatztext => GetMap<Artikel>().GetField(nameof(Zusatztext));
        }
    }
}
