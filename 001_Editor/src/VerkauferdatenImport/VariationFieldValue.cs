namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
    /// <summary>
    /// One value of a <see cref="VariationField"/> with the files and lines it was read from.
    /// </summary>
    class VariationFieldValue : FileReferenceCounter
    {
        public VariationFieldValue(string value)
        {
            Value = value;
        }



        public string Value { get; }
    }
}
