namespace MAMPPRO.Model
{
    /// <summary>
    /// Selects which extras operation runs: adding or removing a package, or deleting a host.
    /// </summary>
    public enum EnumExtrasAction
    {
        AddPackage,
        RemovePackage,
        DeleteHost
    }
    /// <summary>
    /// Lowercase names are kept as declared; ok, the first member, is the default value.
    /// </summary>
    public enum xdebugCacheModelTypes
    {
        ok,
        confnotvalid,
        expired,
        demo,
        failed,
        trialactive
    }
}
