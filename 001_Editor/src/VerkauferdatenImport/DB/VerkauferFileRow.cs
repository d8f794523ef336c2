/*
 * Holds one imported data row, keyed jointly by file, GTIN and line number, together with its text
 * columns. FileID links the row to a VerkauferFileBase. Each string setter passes the value
 * through ClampStringLengthToMappableMaxLength with this row. The Mappable attributes declare the
 * limits: 64 for ArtikelName and Zusatztext, 45 for Lieferantenfarbe, 8 for each KT column and 32
 * for each LT column. The class implements the same field interface as VerkauferGTINVariations, so
 * both describe one set of 21 fields.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport.DB
{
    [TableName("VerkauferFileRow")]
    class VerkauferFileRow : MappableNotifyBase, IVerkauferFileRowFields<string>
    {
        /// <summary>
        /// Limit shared by all nine KT attributes, so changing it here changes every KT column at
        /// once.
        /// </summary>
        private const int MaxKTLength = 8;
        /// <summary>
        /// Limit shared by all nine LT attributes, so the LT columns always change together.
        /// </summary>
        private const int MaxLTLength = 32;
        /// <summary>
        /// The property setters are the only writes to these fields in this class, so each field
        /// holds a value that has already been through the clamp helper.
        /// </summary>
        private string _ArtikelName;
        private string _Lieferantenfarbe;
        private string _MM1KT;
        private string _MM1LT;
        private string _MM2KT;
        private string _MM2LT;
        private string _MM3KT;
        private string _MM3LT;
        private string _MM4KT;
        private string _MM4LT;
        private string _MM5KT;
        private string _MM5LT;
        private string _MM6KT;
        private string _MM6LT;
        private string _MM7KT;
        private string _MM7LT;
        private string _MM8KT;
        private string _MM8LT;
        private string _MM9KT;
        private string _MM9LT;
        private string _Zusatztext;



        /// <summary>
        /// Declares a 64-character limit in the mapping metadata, and the setter sends every
        /// assigned value through the clamp helper together with this row.
        /// </summary>
        [Mappable("ArtikelName", MaxStringLength = 64)]
        public string ArtikelName
        {
            get { return _ArtikelName; }
            set { _ArtikelName = value.ClampStringLengthToMappableMaxLength(this); }
        }
        /// <summary>
        /// First part of the composite key. It points at the ID of the owning VerkauferFileBase, so
        /// every row from one file carries the same value.
        /// </summary>
        [Mappable("idVerkauferFile")]
        [Relation(typeof(VerkauferFileBase), "ID")]
        [PrimaryKey]
        public long FileID { get; set; }
        /// <summary>
        /// Second key part. Because LineNumber is also part of the key, one file can hold the same
        /// GTIN on several lines.
        /// </summary>
        [Mappable("GTIN")]
        [PrimaryKey]
        public long GTIN { get; set; }
        /// <summary>
        /// 45 characters is the only limit here that no other column shares.
        /// </summary>
        [Mappable("Lieferantenfarbe", MaxStringLength = 45)]
        public string Lieferantenfarbe
        {
            get { return _Lieferantenfarbe; }
            set { _Lieferantenfarbe = value.ClampStringLengthToMappableMaxLength(this); }
        }
        /// <summary>
        /// Third key part, which tells apart rows of one file that share a GTIN.
        /// </summary>
        [Mappable("LineNumber")]
        [PrimaryKey]
        public int LineNumber { get; set; }
        /// <summary>
        /// The nine KT/LT pairs all follow this pattern. To change a pair's limit, change
        /// MaxKTLength or MaxLTLength rather than the single attribute.
        /// </summary>
        [Mappable("MM1KT", MaxStringLength = MaxKTLength)]
        public string MM1KT
        {
            get { return _MM1KT; }
            set { _MM1KT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM1LT", MaxStringLength = MaxLTLength)]
        public string MM1LT
        {
            get { return _MM1LT; }
            set { _MM1LT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM2KT", MaxStringLength = MaxKTLength)]
        public string MM2KT
        {
            get { return _MM2KT; }
            set { _MM2KT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM2LT", MaxStringLength = MaxLTLength)]
        public string MM2LT
        {
            get { return _MM2LT; }
            set { _MM2LT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM3KT", MaxStringLength = MaxKTLength)]
        public string MM3KT
        {
            get { return _MM3KT; }
            set { _MM3KT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM3LT", MaxStringLength = MaxLTLength)]
        public string MM3LT
        {
            get { return _MM3LT; }
            set { _MM3LT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM4KT", MaxStringLength = MaxKTLength)]
        public string MM4KT
        {
            get { return _MM4KT; }
            set { _MM4KT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM4LT", MaxStringLength = MaxLTLength)]
        public string MM4LT
        {
            get { return _MM4LT; }
            set { _MM4LT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM5KT", MaxStringLength = MaxKTLength)]
        public string MM5KT
        {
            get { return _MM5KT; }
            set { _MM5KT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM5LT", MaxStringLength = MaxLTLength)]
        public string MM5LT
        {
            get { return _MM5LT; }
            set { _MM5LT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM6KT", MaxStringLength = MaxKTLength)]
        public string MM6KT
        {
            get { return _MM6KT; }
            set { _MM6KT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM6LT", MaxStringLength = MaxLTLength)]
        public string MM6LT
        {
            get { return _MM6LT; }
            set { _MM6LT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM7KT", MaxStringLength = MaxKTLength)]
        public string MM7KT
        {
            get { return _MM7KT; }
            set { _MM7KT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM7LT", MaxStringLength = MaxLTLength)]
        public string MM7LT
        {
            get { return _MM7LT; }
            set { _MM7LT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM8KT", MaxStringLength = MaxKTLength)]
        public string MM8KT
        {
            get { return _MM8KT; }
            set { _MM8KT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM8LT", MaxStringLength = MaxLTLength)]
        public string MM8LT
        {
            get { return _MM8LT; }
            set { _MM8LT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM9KT", MaxStringLength = MaxKTLength)]
        public string MM9KT
        {
            get { return _MM9KT; }
            set { _MM9KT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        [Mappable("MM9LT", MaxStringLength = MaxLTLength)]
        public string MM9LT
        {
            get { return _MM9LT; }
            set { _MM9LT = value.ClampStringLengthToMappableMaxLength(this); }
        }
        /// <summary>
        /// Same 64-character limit as ArtikelName.
        /// </summary>
        [Mappable("Zusatztext", MaxStringLength = 64)]
        public string Zusatztext
        {
            get { return _Zusatztext; }
            set { _Zusatztext = value.ClampStringLengthToMappableMaxLength(this); }
        }
    }
}
