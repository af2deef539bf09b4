using System;

namespace windowsAppProcedureCore.util
{
    /// <summary>
    /// Stand-in for the helper that decrypts assets/verify.data, the front end's encrypted script.
    /// Its key and cipher are not part of this repository, so it decrypts nothing.
    /// </summary>
    public static class AesEncryptionHelper
    {
        public static string Decrypt(string data)
        {
            throw new NotSupportedException("AesEncryptionHelper is a stand-in: assets/verify.data cannot be decrypted by this build.");
        }
    }
}
