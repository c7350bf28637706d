// Stand-in for the BBDSLicensePlatform client: the licence server it asks can't be reached from
// here, so every key is refused. No key, setting or date makes it answer valid.
namespace BBDSLicensePlatform
{
    using System;

    public enum ValidLicense
    {
        Invalid,
        Valid
    }

    public class License : IDisposable
    {
        public ValidLicense ValidateLicense(string productID, string machineID, string key)
        {
            return ValidLicense.Invalid;
        }

        public void Dispose()
        {
        }
    }
}
