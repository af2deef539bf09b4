using System;
using System.Text;

namespace windowsAppProcedureCore.util
{
    public static class Base64Encoding
    {
        public static string Decode(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
