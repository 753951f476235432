namespace CloudProviders.OneDrive.Misc
{
    /// <summary>
    /// CRC-32 as a HashAlgorithm, from the Crc32.NET package, under the name OneDriveHash uses.
    /// </summary>
    public class Crc32 : Force.Crc32.Crc32Algorithm
    {
    }
}
