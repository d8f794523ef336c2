/*
 * Carries the article fields shared with Artikel: name, extra text and supplier reference.
 * TableName binds the type to the table Artikel. Each setter stores its value and raises a change
 * notice.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("Artikel")]
    public class ArtikelBase : RatableIDAddedChangedObject
    {
        private string _Name;
        private string _Zusatztext;
        private long _LieferantID;

        [Mappable(MaxStringLength = 255)]
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string Zusatztext
        {
            get { return _Zusatztext; }
            set
            {
                _Zusatztext = value;
                RaisePropertyChanged(nameof(Zusatztext));
            }
        }

        /// <summary>
        /// nameof(ID) yields the string ID, which names the key column of LieferantBase that this
        /// reference points to.
        /// </summary>
        [Mappable]
        [Relation(typeof(LieferantBase), nameof(ID))]
        public long LieferantID
        {
            get { return _LieferantID; }
            set
            {
                _LieferantID = value;
                RaisePropertyChanged(nameof(LieferantID));
            }
        }
    }
}
