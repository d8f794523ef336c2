/*
 * Extends the stored variation result with three display strings: Artikelname, LieferantName and
 * SKU. All three are mapped only with MapDirection.RightObject, so the key and flag columns stay
 * in the base class. Each setter raises change notification under its own name.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Eine bei einer Anreicherung gefundene Variation mit SKU, Artikelname und Lieferant aus den Joins.</summary>
    public class AnreicherungVariationsResult : AnreicherungVariationsResultBase
    {
        private string _Artikelname;
        private string _LieferantName;
        private string _SKU;

        [Mappable(Direction = MapDirection.RightObject)]
        public string Artikelname
        {
            get { return _Artikelname; }
            set
            {
                _Artikelname = value;
                RaisePropertyChanged(nameof(Artikelname));
            }
        }

        [Mappable(Direction = MapDirection.RightObject)]
        public string LieferantName
        {
            get { return _LieferantName; }
            set
            {
                _LieferantName = value;
                RaisePropertyChanged(nameof(LieferantName));
            }
        }

        /// <summary>
        /// The SKU of the found variation, carried alongside ArtikelVariationID for display.
        /// </summary>
        [Mappable(Direction = MapDirection.RightObject)]
        public string SKU
        {
            get { return _SKU; }
            set
            {
                _SKU = value;
                RaisePropertyChanged(nameof(SKU));
            }
        }
    }
}
