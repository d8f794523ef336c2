namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Die Art eines <see cref="AnreicherungEndpoint"/>.</summary>
    public enum AnreicherungEndpointType
    {
        FTP = 0,
        SSH = 1,
    }
}
