namespace Habanero.Licensing
{
    /// <summary>
    /// The product a license is for, read from the license's first line: the product name, then its version.
    /// </summary>
    public sealed class LicensedProductInformation
    {
        public string ProductName { get; private set; }

        public VersionNumber Version { get; private set; }

        // validate can be converted: a name, a space and a version

        public static bool CanParse(string input)
        {
            int lastSpace = input.LastIndexOf(' ');
            return lastSpace > 0 && VersionNumber.CanParse(input.Substring(lastSpace + 1));
        }

        // parse from string, the version being the last word

        public static LicensedProductInformation Parse(string input)
        {
            int lastSpace = input.LastIndexOf(' ');
            LicensedProductInformation result = new LicensedProductInformation();
            result.ProductName = input.Substring(0, lastSpace);
            result.Version = VersionNumber.Parse(input.Substring(lastSpace + 1));
            return result;
        }

        public override string ToString()
        {
            return ProductName + " " + Version;
        }
    }
}
