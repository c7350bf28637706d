namespace CyneVio
{
    using System;
    using System.Linq;

    /// <summary>
    /// Short example of the option store: each argument key=value sets an option and each bare key
    /// deletes one; the options are saved to this exe's config file, then printed with the answer
    /// of the licence check for the option LicenseKey.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Settings.LoadAppConfig();

            foreach (string arg in args)
            {
                int split = arg.IndexOf('=');
                if (split >= 0)
                    Settings.SetOption(arg.Substring(0, split), arg.Substring(split + 1));
                else
                    Settings.DeleteOption(arg);
            }

            Settings.SaveAppConfig();

            foreach (string key in Settings.Options.Keys.Cast<string>().OrderBy(k => k))
                Console.WriteLine(key + " = " + Settings.GetOption(key));
            Console.WriteLine("Licence: " + Settings.CheckLicense(Settings.GetOption("LicenseKey")));
        }
    }
}
