/*
 * A picture of an article variation in the VariationPicture table, built on PictureBase's BLOB
 * handling. The ForeignKey override only adds a Relation to ArtikelVariationBase and keeps the
 * value stored in the base property.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("VariationPicture")]
    public class VariationPicture : PictureBase, IEnableable
    {
        private long? _GTINBildGTIN;
        /// <summary>
        /// New pictures start enabled, and only setting IsEnabled to false turns that off.
        /// </summary>
        private bool _IsEnabled = true;

        [Mappable]
        public long? GTINBildGTIN
        {
            get { return _GTINBildGTIN; }
            set
            {
                _GTINBildGTIN = value;
                RaisePropertyChanged(nameof(GTINBildGTIN));
            }
        }

        [Mappable]
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        [Mappable]
        [Relation(typeof(ArtikelVariationBase), nameof(ID))]
        public override long? ForeignKey
        {
            get { return base.ForeignKey; }
            set { base.ForeignKey = value; }
        }
    }
}
