namespace de.BrileTia.PIM.Tools
{
    /// <summary>What this build of PIMtools is: neither a beta release nor the Editor's own copy.</summary>
    public static class PimToolsVersion
    {
        public static bool IsBetaVersion => false;
        public static bool IsForEditor => false;
    }
}
