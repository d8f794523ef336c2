/*
 * Extends MerkmalBase, which carries the Merkmal table name, with several code columns, a color as
 * text and the short code ShortCutIM64. NameString and TypeString are mapped in the FromSQL
 * direction only, and LocalizedName prefers NonLocalizedName over NameString. ToString and its
 * format overload turn the Merkmal into display text, and the nested Fields hides
 * MerkmalBase.Fields with lookups through the Merkmal map.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    public class Merkmal : MerkmalBase
    {
        private string _BTECode;
        private string _Colors;
        private string _DTBCode;
        private string _EASCode;
        private string _FEDASCode;
        private string _ModeCode;
        private string _NameString;
        private string _ShortCutIM64;
        private string _TypeString;

        /// <summary>
        /// One of five code columns (BTECode, DTBCode, EASCode, FEDASCode, ModeCode), each limited
        /// to 255 characters.
        /// </summary>
        [Mappable(MaxStringLength = 255)]
        public string BTECode
        {
            get { return _BTECode; }
            set
            {
                _BTECode = value;
                RaisePropertyChanged(nameof(BTECode));
            }
        }

        /// <summary>Die Farbe des Merkmals als Text (Color.ToString()).</summary>
        [Mappable(MaxStringLength = 255)]
        public string Colors
        {
            get { return _Colors; }
            set
            {
                _Colors = value;
                RaisePropertyChanged(nameof(Colors));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string DTBCode
        {
            get { return _DTBCode; }
            set
            {
                _DTBCode = value;
                RaisePropertyChanged(nameof(DTBCode));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string EASCode
        {
            get { return _EASCode; }
            set
            {
                _EASCode = value;
                RaisePropertyChanged(nameof(EASCode));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string FEDASCode
        {
            get { return _FEDASCode; }
            set
            {
                _FEDASCode = value;
                RaisePropertyChanged(nameof(FEDASCode));
            }
        }

        /// <summary>Der angezeigte Name: der nicht lokalisierte Name, sonst der Text des StringSets (<see cref="NameString"/>).</summary>
        public string LocalizedName => string.IsNullOrWhiteSpace(NonLocalizedName) ? NameString : NonLocalizedName;

        [Mappable(MaxStringLength = 255)]
        public string ModeCode
        {
            get { return _ModeCode; }
            set
            {
                _ModeCode = value;
                RaisePropertyChanged(nameof(ModeCode));
            }
        }

        /// <summary>Der Text des StringSets in der gewählten Sprache (AddPimStringSelect).</summary>
        [Mappable(Direction = MapDirection.FromSQL)]
        public string NameString
        {
            get { return _NameString; }
            set
            {
                _NameString = value;
                RaisePropertyChanged(nameof(NameString));
                // LocalizedName is computed from NameString, so its change notice is raised here
                // too, letting bindings on it refresh.
                RaisePropertyChanged(nameof(LocalizedName));
            }
        }

        /// <summary>
        /// Limited to 64 characters, while ShortCutIM32 from MerkmalBase is limited to 32.
        /// </summary>
        [Mappable(MaxStringLength = 64)]
        public string ShortCutIM64
        {
            get { return _ShortCutIM64; }
            set
            {
                _ShortCutIM64 = value;
                RaisePropertyChanged(nameof(ShortCutIM64));
            }
        }

        /// <summary>Der Name des Merkmaltyps (AddPimStringSelect&lt;MerkmalType, Merkmal&gt;).</summary>
        [Mappable(Direction = MapDirection.FromSQL)]
        public string TypeString
        {
            get { return _TypeString; }
            set
            {
                _TypeString = value;
                RaisePropertyChanged(nameof(TypeString));
            }
        }

        /// <summary>
        /// Plain ToString uses MultipleStringSet, so a Merkmal shows as ShortCutIM32-LocalizedName.
        /// </summary>
        public override string ToString() => ToString(MerkmalStringFormat.MultipleStringSet);

        /// <summary>
        /// Like LieferantBase.ToString(format) but with LocalizedName in place of Description:
        /// FirstLocaleOrBaseText prefers the name, the default prefers ShortCutIM32, each falling
        /// back when blank, and MultipleStringSet with ShortCutIM32 "RT", NameString "Rot" and no
        /// NonLocalizedName gives "RT-Rot".
        /// </summary>
        public string ToString(MerkmalStringFormat format)
        {
            switch (format)
            {
                case MerkmalStringFormat.FirstLocaleOrBaseText:
                    return string.IsNullOrWhiteSpace(LocalizedName) ? ShortCutIM32 : LocalizedName;
                case MerkmalStringFormat.MultipleStringSet:
                    return $"{ShortCutIM32}-{LocalizedName}";
                default:
                    return string.IsNullOrWhiteSpace(ShortCutIM32) ? LocalizedName : ShortCutIM32;
            }
        }

        /// <summary>Die Spalten einzelner Eigenschaften (<c>Fields.Colors.Name</c>).</summary>
        public new static class Fields
        {
            /// <summary>
            /// The new modifier hides MerkmalBase.Fields, so Merkmal.Fields.Data looks up through
            /// GetMap&lt;Merkmal&gt;() while MerkmalBase.Fields.Data uses
            /// GetMap&lt;MerkmalBase&gt;(); each access repeats the lookup.
            /// </summary>
            public static MappableFieldInfo Colors => GetMap<Merkmal>().GetField(nameof(Colors));
            public static MappableFieldInfo Data => GetMap<Merkmal>().GetField(nameof(Data));
            public static MappableFieldInfo DataType => GetMap<Merkmal>().GetField(nameof(DataType));
            public static MappableFieldInfo ID => GetMap<Merkmal>().GetField(nameof(ID));
        }
    }
}
