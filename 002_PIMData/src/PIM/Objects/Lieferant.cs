/*
 * Extends LieferantBase, which carries the Lieferant table name, with maintenance and release
 * flags, a last product update time, a 255-character ShortCutIM64 and a set of Count values. The
 * Count properties are mapped with Direction = MapDirection.FromSQL, unlike the other mapped
 * properties. The nested Fields class exposes mapping info for a few columns by property name.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    public class Lieferant : LieferantBase, IFreigabe
    {
        private bool _AktivGepflegt;
        private int? _CountArtikel;
        private int? _CountArtikelVariationen;
        private int? _CountGLN;
        private int? _CountGPSRKontakte;
        private int? _CountGTIN;
        private int? _CountKontakte;
        private int? _CountSerien;
        private bool _Freigegeben;
        private DateTime? _LastProductUpdate;
        private string _ShortCutIM64;

        /// <summary>
        /// Mapped boolean flag; like every setter here it stores the value and raises its own
        /// change notice.
        /// </summary>
        [Mappable]
        public bool AktivGepflegt
        {
            get { return _AktivGepflegt; }
            set
            {
                _AktivGepflegt = value;
                RaisePropertyChanged(nameof(AktivGepflegt));
            }
        }

        /// <summary>
        /// Nullable so a missing value stays null instead of reading as 0; this and the six other
        /// Count properties are mapped in the FromSQL direction only.
        /// </summary>
        [Mappable(Direction = MapDirection.FromSQL)]
        public int? CountArtikel
        {
            get { return _CountArtikel; }
            set
            {
                _CountArtikel = value;
                RaisePropertyChanged(nameof(CountArtikel));
            }
        }

        [Mappable(Direction = MapDirection.FromSQL)]
        public int? CountArtikelVariationen
        {
            get { return _CountArtikelVariationen; }
            set
            {
                _CountArtikelVariationen = value;
                RaisePropertyChanged(nameof(CountArtikelVariationen));
            }
        }

        [Mappable(Direction = MapDirection.FromSQL)]
        public int? CountGLN
        {
            get { return _CountGLN; }
            set
            {
                _CountGLN = value;
                RaisePropertyChanged(nameof(CountGLN));
            }
        }

        [Mappable(Direction = MapDirection.FromSQL)]
        public int? CountGPSRKontakte
        {
            get { return _CountGPSRKontakte; }
            set
            {
                _CountGPSRKontakte = value;
                RaisePropertyChanged(nameof(CountGPSRKontakte));
            }
        }

        [Mappable(Direction = MapDirection.FromSQL)]
        public int? CountGTIN
        {
            get { return _CountGTIN; }
            set
            {
                _CountGTIN = value;
                RaisePropertyChanged(nameof(CountGTIN));
            }
        }

        [Mappable(Direction = MapDirection.FromSQL)]
        public int? CountKontakte
        {
            get { return _CountKontakte; }
            set
            {
                _CountKontakte = value;
                RaisePropertyChanged(nameof(CountKontakte));
            }
        }

        [Mappable(Direction = MapDirection.FromSQL)]
        public int? CountSerien
        {
            get { return _CountSerien; }
            set
            {
                _CountSerien = value;
                RaisePropertyChanged(nameof(CountSerien));
            }
        }

        /// <summary>
        /// Implements IFreigabe.Freigegeben and is stored like the other mapped flags.
        /// </summary>
        [Mappable]
        public bool Freigegeben
        {
            get { return _Freigegeben; }
            set
            {
                _Freigegeben = value;
                RaisePropertyChanged(nameof(Freigegeben));
            }
        }

        /// <summary>
        /// Nullable, so a Lieferant without a recorded product update keeps null.
        /// </summary>
        [Mappable]
        public DateTime? LastProductUpdate
        {
            get { return _LastProductUpdate; }
            set
            {
                _LastProductUpdate = value;
                RaisePropertyChanged(nameof(LastProductUpdate));
            }
        }

        /// <summary>
        /// Limited to 255 characters here, while Merkmal limits its ShortCutIM64 to 64.
        /// </summary>
        [Mappable(MaxStringLength = 255)]
        public string ShortCutIM64
        {
            get { return _ShortCutIM64; }
            set
            {
                _ShortCutIM64 = value;
                RaisePropertyChanged(nameof(ShortCutIM64));
            }
        }

        /// <summary>Die Spalten einzelner Eigenschaften (<c>Fields.ID.Name</c>).</summary>
        public static class Fields
        {
            /// <summary>
            /// Each access looks the field up again through GetMap&lt;Lieferant&gt;(); nameof
            /// yields the Fields member's own name, which matches the property looked up.
            /// Description and ShortCutIM32 are declared on LieferantBase but are looked up through
            /// the Lieferant map.
            /// </summary>
            public static MappableFieldInfo Description => GetMap<Lieferant>().GetField(nameof(Description));
            public static MappableFieldInfo ID => GetMap<Lieferant>().GetField(nameof(ID));
            public static MappableFieldInfo ShortCutIM32 => GetMap<Lieferant>().GetField(nameof(ShortCutIM32));
        }
    }
}
