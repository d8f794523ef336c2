namespace de.BrileTia.PIM.Objects
{
    /// <summary>Wie ein Merkmal (oder Lieferant) als Text ausgegeben wird.</summary>
    public enum MerkmalStringFormat
    {
        /// <summary>Nur das Kürzel (ShortCutIM32).</summary>
        BaseText = 0,
        K = BaseText,
        Original = BaseText,
        NoAdditionalParts = BaseText,

        /// <summary>Der Text (erste Sprache bzw. Bezeichnung), sonst das Kürzel.</summary>
        FirstLocaleOrBaseText = 1,
        KT = FirstLocaleOrBaseText,

        /// <summary>Kürzel und Text: "Kürzel-Text" (der Langtext, wie ihn der WorkerTool-Export schreibt).</summary>
        MultipleStringSet = 2,
        LT = MultipleStringSet,
        COMPOSED = MultipleStringSet,
        DescriptionWithID = MultipleStringSet,
    }
}
