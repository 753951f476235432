/*
 * Builds a provider for a CloudProvider value: Dropbox and OneDrive get their concrete classes,
 * and any other value returns null. The optional configuration is assigned only when an instance
 * was created.
 */
using CloudProviders;
using CloudProviders.Dropbox;
using CloudProviders.OneDrive;

namespace CloudProviders
{
    public class MAMPCloudProviderFactory
    {
        public static IMAMPCloudProvider Create(CloudProvider provider, IMAMPCloudProviderConfig configuration = null)
        {
            IMAMPCloudProvider cloudProvider = null;
            switch(provider) 
            {
                case CloudProvider.Dropbox:
                    cloudProvider = new DropboxProvider();
                    break;
                case CloudProvider.OneDrive:
                    cloudProvider = new OneDriveProvider();
                    break;

                default: break;
            }

            if (cloudProvider != null) cloudProvider.Config = configuration;

            return cloudProvider;
        } 
    }
}
