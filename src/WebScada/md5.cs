/*
 * Hashes the UTF-8 bytes of a string with MD5 and returns the 16-byte digest as 32 lowercase hex
 * characters.
 */
namespace WebScada
{
    using System.Text;

    public class md5
    {
        public static string encrypt(string str)
        {
            string result = "";
            System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();
            byte[] resultBytes = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(str));

            for (int i = 0; i < resultBytes.Length; i++)
            {
                result += resultBytes[i].ToString("x2");
            }

            return result;
        }
    }
}
