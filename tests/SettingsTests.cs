namespace CyneVio.Tests
{
    using System.Configuration;
    using System.IO;
    using BBDSLicensePlatform;
    using EWS_Capture_Processor;
    using Xunit;

    public class SettingsTests
    {
        [Fact]
        public void SavedOptionsComeBackFromTheConfigFileAndAreNotKeptInClear()
        {
            Settings.SetOption("Colour", "red");
            Settings.SaveAppConfig();
            Settings.SetOption("Colour", "blue");
            Settings.SetOption("Server", "mail.example.com");
            Settings.SaveAppConfig();
            Settings.DeleteOption("Server");

            Settings.LoadAppConfig();

            Assert.Equal("blue", Settings.GetOption("Colour"));
            Assert.Equal("mail.example.com", Settings.GetOption("Server"));
            Assert.Equal("", Settings.GetOption("Missing"));
            string config = File.ReadAllText(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath);
            Assert.DoesNotContain("blue", config);
            Assert.DoesNotContain("mail.example.com", config);
        }

        [Fact]
        public void DecryptingTextThatEncryptionDidNotMakeGivesEmpty()
        {
            Assert.Equal("", Encryption.DecryptString("not encrypted"));
        }

        [Fact]
        public void CheckLicenseRefusesTheKey()
        {
            Assert.Equal(ValidLicense.Invalid, Settings.CheckLicense("ABC-123"));
        }
    }
}
