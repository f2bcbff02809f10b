/*
 * STAND-IN. The program's Config.ser holds its logos encrypted; this project does not decrypt it.
 * DecryptStringFromBytes_Aes decodes nothing and returns no text, so the windows that read
 * Config.ser find no entries and show no logo. The shipped Config.ser is empty.
 */
namespace GaldeVik.GeneralService
{
    public static class FileEncipher
    {
        /// <summary>
        /// Stand-in: returns empty text whatever it is given.
        /// </summary>
        public static string DecryptStringFromBytes_Aes(string cipherText)
        {
            return string.Empty;
        }
    }
}
