namespace Infrastructure
{
    /// <summary>
    /// Names of the shell's regions that the modules place their views in.
    /// </summary>
    public static class RegionNames
    {
        public const string ContentRegion = "ContentRegion";
    }
}
