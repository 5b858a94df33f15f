using System;
using System.ComponentModel;
using Habanero.Licensing;

namespace Example
{
    // Validates a license: dotnet run --project example -- <salt> [license file]
    // Without a file, the license is Example.lic.txt beside this assembly.
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                LicenseInformation info = args.Length > 1
                    ? LicenseHelper.ValidateLicense(args[1], args[0])
                    : LicenseHelper.ValidateLicense(typeof(Program), args[0]);
                Console.WriteLine(info);
                return 0;
            }
            catch (LicenseException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
