/*
 * Collects, for one GTIN, one VariationField per imported row field, matching VerkauferFileRow's
 * field set through IVerkauferFileRowFields. KT fields use VariationFieldKurztext and all others
 * use plain VariationField. HasRecommendation is true as soon as any of the 21 fields has a
 * recommendation, and enumerating the object yields all 21 fields. PimArtikelID and PimVariationID
 * are set from outside, and HasPimData needs both of them.
 */
using de.BrileTia.PIM.Editor.VerkauferdatenImport.DB;
using System.Collections;
using System.Collections.Generic;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
    class VerkauferGTINVariations : FileReferenceCounter, IVerkauferFileRowFields<VariationField>, IEnumerable<VariationField>
    {
        public VerkauferGTINVariations(long gTIN)
        {
            // The GTIN is fixed at construction, and every field starts as a freshly created
            // instance.
            GTIN = gTIN;
        }



        public VariationField ArtikelName { get; } = new VariationField();
        public long GTIN { get; }
        /// <summary>
        /// Both IDs must be present, so a variation ID without an article ID still gives false.
        /// </summary>
        public bool HasPimData => PimVariationID != null && PimArtikelID != null;
        /// <summary>
        /// Lists all 21 fields by hand. A field added to the class must also be added here and in
        /// GetEnumerator, or both will ignore it.
        /// </summary>
        public bool HasRecommendation => ArtikelName.HasRecommendation ||
                                         Lieferantenfarbe.HasRecommendation ||
                                         MM1KT.HasRecommendation || MM1LT.HasRecommendation ||
                                         MM2KT.HasRecommendation || MM2LT.HasRecommendation ||
                                         MM3KT.HasRecommendation || MM3LT.HasRecommendation ||
                                         MM4KT.HasRecommendation || MM4LT.HasRecommendation ||
                                         MM5KT.HasRecommendation || MM5LT.HasRecommendation ||
                                         MM6KT.HasRecommendation || MM6LT.HasRecommendation ||
                                         MM7KT.HasRecommendation || MM7LT.HasRecommendation ||
                                         MM8KT.HasRecommendation || MM8LT.HasRecommendation ||
                                         MM9KT.HasRecommendation || MM9LT.HasRecommendation ||
                                         Zusatztext.HasRecommendation;
        public long? PimArtikelID { get; set; }
        public long? PimVariationID { get; set; }
        public VariationField Lieferantenfarbe { get; } = new VariationField();
        /// <summary>
        /// Each KT field is created as VariationFieldKurztext and each LT field as a plain
        /// VariationField. The getters are read-only, so these instances last as long as this
        /// object.
        /// </summary>
        public VariationField MM1KT { get; } = new VariationFieldKurztext();
        public VariationField MM1LT { get; } = new VariationField();
        public VariationField MM2KT { get; } = new VariationFieldKurztext();
        public VariationField MM2LT { get; } = new VariationField();
        public VariationField MM3KT { get; } = new VariationFieldKurztext();
        public VariationField MM3LT { get; } = new VariationField();
        public VariationField MM4KT { get; } = new VariationFieldKurztext();
        public VariationField MM4LT { get; } = new VariationField();
        public VariationField MM5KT { get; } = new VariationFieldKurztext();
        public VariationField MM5LT { get; } = new VariationField();
        public VariationField MM6KT { get; } = new VariationFieldKurztext();
        public VariationField MM6LT { get; } = new VariationField();
        public VariationField MM7KT { get; } = new VariationFieldKurztext();
        public VariationField MM7LT { get; } = new VariationField();
        public VariationField MM8KT { get; } = new VariationFieldKurztext();
        public VariationField MM8LT { get; } = new VariationField();
        public VariationField MM9KT { get; } = new VariationFieldKurztext();
        public VariationField MM9LT { get; } = new VariationField();
        public VariationField Zusatztext { get; } = new VariationField();

        /// <summary>
        /// The order differs from the property order. ArtikelName, Lieferantenfarbe and Zusatztext
        /// come first, then KT 1 to 9, then LT 1 to 9, for 21 fields in all. Any use by position
        /// must follow this order.
        /// </summary>
        public IEnumerator<VariationField> GetEnumerator()
        {
            yield return ArtikelName;
            yield return Lieferantenfarbe;
            yield return Zusatztext;
            yield return MM1KT;
            yield return MM2KT;
            yield return MM3KT;
            yield return MM4KT;
            yield return MM5KT;
            yield return MM6KT;
            yield return MM7KT;
            yield return MM8KT;
            yield return MM9KT;
            yield return MM1LT;
            yield return MM2LT;
            yield return MM3LT;
            yield return MM4LT;
            yield return MM5LT;
            yield return MM6LT;
            yield return MM7LT;
            yield return MM8LT;
            yield return MM9LT;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumeration delegates here, so both forms yield the same sequence.
            return GetEnumerator();
        }
    }
}
