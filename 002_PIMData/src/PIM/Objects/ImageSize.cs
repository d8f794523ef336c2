namespace de.BrileTia.PIM.Objects
{
    /// <summary>Bildgrößen, die der PIM-Server ausliefert (<c>/api/v1/picture?size=original</c>).</summary>
    public enum ImageSize
    {
        Small = 0,
        Medium = 1,
        Large = 2,
        Original = 3,
    }
}
