/*
 * Maps a contact row of a Lieferant: an ID, its Kontaktkategorie and the owning LieferantID,
 * related to LieferantBase.ID.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("Lieferantenkontakt")]
    public class Lieferantenkontakt : IDObject
    {
        /// <summary>
        /// Defaults to Allgemein, the 0 member, until set.
        /// </summary>
        private Kontaktkategorie _Kategorie;
        private long _LieferantID;

        [Mappable]
        public Kontaktkategorie Kategorie
        {
            get { return _Kategorie; }
            set
            {
                _Kategorie = value;
                RaisePropertyChanged(nameof(Kategorie));
            }
        }

        /// <summary>
        /// Not nullable, so a new contact holds 0 until a Lieferant is assigned.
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
