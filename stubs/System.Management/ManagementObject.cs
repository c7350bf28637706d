// Stand-in for System.Management's ManagementObject: Mono does not implement its indexer. Only
// Win32_OperatingSystem's SerialNumber is answered, with this machine's id from /etc/machine-id.
namespace System.Management
{
    using System.IO;

    public class ManagementObject
    {
        private readonly string path;

        public ManagementObject(string path)
        {
            this.path = path;
        }

        public object this[string propertyName]
        {
            get
            {
                if (path.StartsWith("Win32_OperatingSystem") && propertyName == "SerialNumber")
                    return File.ReadAllText("/etc/machine-id").Trim();
                throw new NotImplementedException(propertyName);
            }
        }
    }
}
