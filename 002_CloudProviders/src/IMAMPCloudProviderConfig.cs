namespace CloudProviders
{
    /// <summary>
    /// The configuration a provider is created with; each provider accepts its own kind.
    /// </summary>
    public interface IMAMPCloudProviderConfig
    {
    }
}
