namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
    /// <summary>
    /// A Merkmal short text (KT) field: "-" stands for no Merkmal.
    /// </summary>
    class VariationFieldKurztext : VariationField
    {
        public override bool IsEmptyValue(string value)
        {
            return base.IsEmptyValue(value) || value.Trim() == "-";
        }
    }
}
