/*
 * Holds the core variation fields bound to the table ArtikelVariation: a nullable GTIN, two SKU
 * texts, a supplier colour text and the ID of the owning article. Each setter stores its field and
 * raises a change notice.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("ArtikelVariation")]
    public class ArtikelVariationBase : RatableIDAddedChangedObject
    {
        /// <summary>
        /// _GTIN is long?, so a missing GTIN is null rather than 0.
        /// </summary>
        private long? _GTIN;
        private string _SKU;
        private string _SKU2;
        private string _Lieferantfarbe;
        private long _IDArtikel;

        [Mappable]
        public virtual long? GTIN
        {
            get { return _GTIN; }
            set
            {
                _GTIN = value;
                RaisePropertyChanged(nameof(GTIN));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string SKU
        {
            get { return _SKU; }
            set
            {
                _SKU = value;
                RaisePropertyChanged(nameof(SKU));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string SKU2
        {
            get { return _SKU2; }
            set
            {
                _SKU2 = value;
                RaisePropertyChanged(nameof(SKU2));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string Lieferantfarbe
        {
            get { return _Lieferantfarbe; }
            set
            {
                _Lieferantfarbe = value;
                RaisePropertyChanged(nameof(Lieferantfarbe));
            }
        }

        /// <summary>
        /// IDArtikel refers to ArtikelBase.ID. It is a plain long, so it is 0 until assigned.
        /// </summary>
        [Mappable]
        [Relation(typeof(ArtikelBase), nameof(ID))]
        public long IDArtikel
        {
            get { return _IDArtikel; }
            set
            {
                _IDArtikel = value;
                RaisePropertyChanged(nameof(IDArtikel));
            }
        }
    }
}
