namespace CloudProviders
{
    public enum CloudProvider
    {
        Dropbox,
        OneDrive
    }

    public enum PathType
    {
        Unknown,
        Local,
        Remote
    }

    /// <summary>
    /// How OneDriveAuth picks the account: the first cached one, none (always prompt), or the
    /// operating system's account.
    /// </summary>
    public enum LoginMode
    {
        FirstOfAny,
        NewLogin,
        OSAccount
    }
}
