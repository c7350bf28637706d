/*
 * Holds the product identifier that Settings.CheckLicense passes to license validation.
 */
namespace CyneVio
{
    using System.Management;
    using BBDSLicensePlatform;



    public static class ProductLicense
    {
        public static string ProductID = "YOUR_PRODUCT_ID";
    }
}
