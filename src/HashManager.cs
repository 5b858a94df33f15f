using System;
using System.Globalization;

namespace Habanero.Licensing
{
    /// <summary>
    /// Builds the string that a license code is made from.
    /// </summary>
    internal static class HashManager
    {
        private const string Separator = "|";

        // every part in a fixed order, an absent part left empty
        internal static string CreateHashableString(string serial, string licensedProd, string licensedTo, DateTime? validUntil, string saltOrPublicKey)
        {
            string validUntilString = validUntil.HasValue ? validUntil.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) : String.Empty;
            return String.Join(Separator, serial, licensedProd, licensedTo, validUntilString, saltOrPublicKey);
        }
    }
}
