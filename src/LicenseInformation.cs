/*
 * Carries the fields of a license that passed validation. The setters are internal, so outside the
 * assembly the values are read-only. ToString writes them back as lines with the same prefixes and
 * dd/MM/yyyy invariant format that the validation code strips and parses, ending with the license
 * code and no trailing newline.
 */
using System;
using System.Globalization;

namespace Habanero.Licensing
{
    public sealed class LicenseInformation
    {
        public LicensedProductInformation Product { get; private set; }
        
        internal void SetProduct(LicensedProductInformation value)
        {
            this.Product = value;
        }

        public string LicensedTo { get; private set; }
        
        internal void SetLicensedTo(string value)
        {
            this.LicensedTo = value;
        }

        public DateTime? ValidUntil { get; private set; }
        
        internal void SetValidUntil(DateTime? value)
        {
            this.ValidUntil = value;
        }
    
        public string Serial { get; private set; }

        internal void SetSerial(string value)
        {
            this.Serial = value;
        }

        public string LicenseCode { get; private set; }
        
        internal void SetLicenseCode(string value)
        {
            this.LicenseCode = value;
        }

        public override string ToString()
        {
            string str = string.Empty;
            str += "LicensedProd: " + Product.ToString() + Environment.NewLine;
            str += "Serial: " + Serial + Environment.NewLine;
            // A LicensedTo that is null, empty or whitespace produces no line, and a null
            // ValidUntil likewise drops its line, so the output has three to five lines.
            if (!String.IsNullOrWhiteSpace(LicensedTo)) str += "LicensedTo: " + LicensedTo + Environment.NewLine;
            if (ValidUntil != null) str += "ValidUntil: " + ValidUntil.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + Environment.NewLine;
            str += LicenseCode;

            return str;
        }
    }
}
