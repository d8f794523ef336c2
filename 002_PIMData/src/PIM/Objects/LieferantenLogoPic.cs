using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Ein Logo eines Lieferanten; die Datei liefert der PIM-Server (<c>api/v1/Logo?file=</c>).</summary>
    [TableName("LieferantenLogoPic")]
    public class LieferantenLogoPic : PictureBase
    {
        [Mappable]
        [Relation(typeof(Lieferant), nameof(ID))]
        public override long? ForeignKey
        {
            get { return base.ForeignKey; }
            set { base.ForeignKey = value; }
        }

        /// <summary>Der Lieferant des Logos (<see cref="ForeignKey"/>).</summary>
        public long LieferantID
        {
            get { return ForeignKey ?? 0; }
            set { ForeignKey = value; }
        }
    }
}
