/*
 * Maps the Lieferant table with a Description and a ShortCutIM32, both up to 255 characters, plus
 * ID and stamps from IDAddedChangedObject, and formats itself by MerkmalStringFormat.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("Lieferant")]
    public class LieferantBase : IDAddedChangedObject
    {
        private string _Description;
        private string _ShortCutIM32;

        [Mappable(MaxStringLength = 255)]
        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string ShortCutIM32
        {
            get { return _ShortCutIM32; }
            set
            {
                _ShortCutIM32 = value;
                RaisePropertyChanged(nameof(ShortCutIM32));
            }
        }

        /// <summary>
        /// FirstLocaleOrBaseText prefers Description and the default prefers ShortCutIM32, each
        /// falling back to the other when blank; MultipleStringSet joins both, so ShortCutIM32 "AB"
        /// and Description "Test" give "AB-Test", and a null part leaves only the dash beside the
        /// other.
        /// </summary>
        public string ToString(MerkmalStringFormat format)
        {
            switch (format)
            {
                case MerkmalStringFormat.FirstLocaleOrBaseText:
                    return string.IsNullOrWhiteSpace(Description) ? ShortCutIM32 : Description;
                case MerkmalStringFormat.MultipleStringSet:
                    return $"{ShortCutIM32}-{Description}";
                default:
                    return string.IsNullOrWhiteSpace(ShortCutIM32) ? Description : ShortCutIM32;
            }
        }
    }
}
