/*
 * The product name used in window titles, labels and message boxes.
 */
namespace DraveRia
{
    public class CustomerInfo
    {
        public static string m_NssProductionName = "DraveRia";
    }
}
