// Stand-in for the maker's licence-key decoder (com.talvivel.licensekey), which cannot be had. It
// always refuses: no key decodes to a customer, product or serial number, so every key entered is
// reported invalid. It makes no key.
using System.Text;

namespace com.talvivel.licensekey
{
    public class KeyTransform
    {
        /// <summary>
        /// The key without what is not a letter or digit.
        /// </summary>
        public static string RemoveUnusedChar(string Key)
        {
            StringBuilder kept = new StringBuilder();
            foreach (char c in Key)
            {
                if (char.IsLetterOrDigit(c))
                    kept.Append(c);
            }
            return kept.ToString();
        }

        public static string GetCustomerID(string Key, int Length)
        {
            return null;
        }

        public static string GetProductID(string Key, int CustomerLength, int ProductLength)
        {
            return null;
        }

        public static string GetSerialNumber(string Key, int CustomerLength, int ProductLength)
        {
            return null;
        }
    }
}
