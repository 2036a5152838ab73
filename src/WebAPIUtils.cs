namespace AT.Helpers
{
    /// <summary>
    /// The wire format of the data web API: JSON with type names, TripleDES encrypted, LZMA compressed
    /// </summary>
    public static class WebAPIUtils
    {
        private const string key = "AT.Helpers.WebAPI";

        public static byte[] Encrypt<T>(T value)
        {
            return Cryptography.ToEncryptedCompressedBytes(value, key);
        }

        public static T Decrypt<T>(byte[] bytes)
        {
            return Cryptography.FromEncryptedCompressedBytes<T>(bytes, key);
        }
    }
}
