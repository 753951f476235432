namespace MAMPCore.Utility
{
    /// <summary>
    /// The remote scripts come encrypted with a key that the product hides behind
    /// Conversions.getremotedata. That key is not in the source and no decoder is written here:
    /// decrypting answers false and writes nothing, and the caller takes its error path.
    /// </summary>
    public static class SEAUtilities
    {
        public static bool AESDecryptFile(string sourceFile, string destinationFile, byte[] key, bool flag)
        {
            return false;
        }
    }
}
