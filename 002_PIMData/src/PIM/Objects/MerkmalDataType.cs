namespace de.BrileTia.PIM.Objects
{
    /// <summary>Was in <see cref="MerkmalBase.Data"/> steht.</summary>
    public enum MerkmalDataType
    {
        None = 0,

        /// <summary>Farbwerte: die ersten drei Bytes sind Rot, Grün und Blau.</summary>
        Collection = 1,
    }
}
