using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Habanero.Licensing
{
    /// <summary>
    /// Validates licenses. The license code is checked against a hash of the license contents,
    /// so a license that has been tampered with does not validate.
    /// </summary>
    public class LicenseHelper
    {
        private static string licFileDir;
        private static string licFileName;
        private readonly string prodName;
        private string licensedTo;
        private string serial;
        private string validUntil;
        private string licenseCode;
        private static readonly string machineName = Environment.MachineName;
        /// <summary>
        /// Drawn once when the class is first used, so every validation in the process shares the
        /// same roll, which lies in 0 to 999.
        /// </summary>
        private static readonly int randSeed = NextRoll();
        private static string alternateLicFilePath;

        public LicenseHelper(string prodName)
        {
            this.prodName = prodName;
        }

        public static string LicenseFile
        {
            get
            {
                // An explicit path takes precedence. Otherwise the file sits beside the calling
                // assembly and is named after it, e.g. "MyApp.lic.txt".
                return alternateLicFilePath ?? Path.Combine(licFileDir, licFileName) + ".lic.txt";
            }
        }

        private static void SetAlternateLicensePath(string value)
        {
            alternateLicFilePath = value;
        }

        private static int NextRoll()
        {
            byte[] buffer = new byte[4];
            using (RandomNumberGenerator rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(buffer);
            }
            // The unsigned value modulo 1000 gives 0 to 999, and the cast to int cannot overflow.
            return (int)(BitConverter.ToUInt32(buffer, 0) % 1000);
        }

        #region Validation

        /// <summary>
        /// Validates a license and returns a <see cref="LicenseInformation"/> object, populated with the license information.
        /// </summary>
        /// <param name="licenseFilePath">The license file path.</param>
        /// <param name="saltOrPublicKey">Salt is recommended for private keys. If using a public key, the salt parameter is usually set to null.</param>
        /// <returns>LicenseInformation.</returns>
        public static LicenseInformation ValidateLicense(string licenseFilePath, string saltOrPublicKey)
        {
            return ValidateLicense(licenseFilePath, saltOrPublicKey, 0);
        }

        /// <summary>
        /// Validates a license and returns a <see cref="LicenseInformation"/> object, populated with the license information.
        /// </summary>
        /// <param name="licenseFilePath">The license file path.</param>
        /// <param name="saltOrPublicKey">Salt is recommended for private keys. If using a public key, the salt parameter is usually set to null.</param>
        /// <param name="failpercentage">0-100 range for percentage chance of skipping the license check</param>
        /// <returns>LicenseInformation.</returns>
        public static LicenseInformation ValidateLicense(string licenseFilePath, string saltOrPublicKey, int failpercentage)
        {
            // Setting an explicit path makes LicenseFile ignore any directory and name taken
            // earlier from an assembly.
            SetAlternateLicensePath(licenseFilePath);
            return ValidateLicense(saltOrPublicKey, failpercentage);
        }

        /// <summary>
        /// Validates a license and returns a <see cref="LicenseInformation" /> object, populated with the license information.
        /// </summary>
        /// <param name="callingType">Assembly type for the running process</param>
        /// <param name="saltOrPublicKey">Salt is recommended for private keys. If using a public key, the salt parameter is usually set to null.</param>
        /// <param name="failpercentage">0-100 range for percentage chance of skipping the license check</param>
        /// <returns>LicenseInformation.</returns>
        public static LicenseInformation ValidateLicense(Type callingType, string saltOrPublicKey, int failpercentage)
        {
            SetFilePathFromAssemblyContainingType(callingType);
            return ValidateLicense(saltOrPublicKey, failpercentage);
        }

        /// <summary>
        /// Validates a license and returns a <see cref="LicenseInformation" /> object, populated with the license information.
        /// </summary>
        /// <param name="callingType">Assembly type for the running process</param>
        /// <param name="saltOrPublicKey">Salt is recommended for private keys. If using a public key, the salt parameter is usually set to null.</param>
        /// <returns>LicenseInformation.</returns>
        public static LicenseInformation ValidateLicense(Type callingType, string saltOrPublicKey)
        {
            return ValidateLicense(callingType, saltOrPublicKey, 0);
        }

        private static LicenseInformation ValidateLicense(string saltOrPublicKey, int failpercentage)
        {
            LicenseInformation licInfo = null;

            // Ensure the percentage is between 0 and 100
            int percentage;
            // Clamps the value to 0 to 100, so -5 becomes 0 and 150 becomes 100.
            if (failpercentage <= 100)
            {
                percentage = failpercentage < 0 ? 0 : failpercentage;
            }
            else
            {
                percentage = 100;
            }

            // Random roll in the range 0-999, taken once per process
            int randomSeed = randSeed;

            // Roll the dice
            if (randomSeed >= percentage*10)
            {
                // Get licensing information
                string errorMsg;

                // Reached only when the roll is at least percentage times ten. For example, 25
                // reaches this for rolls 250 to 999, and 0 always reaches it.
                bool sanityCheck = DoValidation(saltOrPublicKey, out licInfo, out errorMsg);

                if (!sanityCheck)
                {
                    errorMsg = string.Format(LicenseResources.LicenseHelper_ValidateLicense_Your_license_is_invalid__0_, errorMsg);
                    // All collected errors go into one message, so the caller sees every failed
                    // check at once.
                    throw new LicenseException(null, null, errorMsg);
                }
            }
            // Null when the roll skipped the check. Otherwise it is populated, because a failure
            // throws above.
            return licInfo;
        }

        /// <summary>
        /// Sets paths based on calling type assembly
        /// </summary>
        /// <param name="callingType"></param>
        private static void SetFilePathFromAssemblyContainingType(Type callingType)
        {
            // Simple assembly name without extension; LicenseFile appends ".lic.txt".
            licFileName = callingType.Assembly.GetName().Name;
            licFileDir = Path.GetDirectoryName(callingType.Assembly.Location);
            // Clears any explicit path so the assembly-derived location is used.
            SetAlternateLicensePath(null);
        }



        /// <summary>
        /// Each check is written as "check &amp;&amp; isValid", so it runs even after an earlier
        /// one failed and adds its own message.
        /// </summary>
        private static bool DoValidation(string saltOrPublicKey, out LicenseInformation licInfo, out string errorMsg)
        {
            licInfo = new LicenseInformation();
            bool isValid = true;
            StringBuilder errBld = new StringBuilder();

            // Attempt to read license file
            string[] lines = File.ReadAllLines(LicenseFile);
            // Layout: product, serial, optional licensed-to, optional valid-until, and the code as
            // the last line. That is 3 to 5 lines.
            isValid = GetLicenseLineCount(lines, errBld) && isValid;

            // Get license pieces
            string licensedProdString = GetLicensedProdString(lines);

            isValid = LicensedProductInformation.CanParse(licensedProdString) && isValid;

            string serial = GetSerial(lines);

            string licensedTo = null;
            string validUntil = null;
            string licenseCode = null;

            // Validate license pieces
            if (lines.Length > 3) licensedTo = GetLicensedToString(lines);

            // Only a five-line file carries an expiry date, on its fourth line.
            if (lines.Length == 5)
            {
                validUntil = GetValidUntilString(lines);
                isValid = ValidateValidUntil(lines, errBld) && isValid;
            }

            if (isValid)
            {
                // The code is always the last line, whatever the line count.
                licenseCode = lines[lines.GetUpperBound(0)].Trim();
                // Runs only when every earlier check passed, so the exact date parse inside it
                // sees a date that already parsed.
                isValid = ValidateLicense(lines, errBld, saltOrPublicKey) && isValid;
            }

            // Load the license object
            if (isValid)
            {
                licInfo.SetLicensedTo(licensedTo);
                licInfo.SetProduct((LicensedProductInformation.Parse(licensedProdString)));
                licInfo.SetSerial(serial);
                // The same format ValidateValidUntil accepted: day, month, four-digit year.
                licInfo.SetValidUntil(validUntil != null ? (DateTime?) DateTime.ParseExact(validUntil, "dd/MM/yyyy", CultureInfo.InvariantCulture) : null);
                licInfo.SetLicenseCode(licenseCode);
            }

            // Set output values
            errorMsg = errBld.ToString();
            return isValid;
        }

        private static string GetValidUntilString(string[] lines)
        {
            // Only the length of the prefix is removed; the prefix text itself is not compared.
            return lines[3].Remove(0, "ValidUntil: ".Length);
        }

        private static string GetLicensedToString(string[] lines)
        {
            return lines[2].Remove(0, "LicensedTo: ".Length);
        }

        private static string GetSerial(string[] lines)
        {
            return lines[1].Remove(0, "Serial: ".Length);
        }

        private static string GetLicensedProdString(string[] lines)
        {
            return lines[0].Remove(0, "LicensedProd: ".Length);
        }

        private static bool ValidateLicense(string[] lines, StringBuilder errBld, string saltOrPublicKey)
        {
            string licensedProdString = GetLicensedProdString(lines);
            string serial = GetSerial(lines);

            DateTime? validUntil = null;
            string licensedTo = null;

            if (lines.Length > 3)
                licensedTo = GetLicensedToString(lines);

            if (lines.Length == 5)
            {
                string validUntilStr = GetValidUntilString(lines);
                validUntil = DateTime.ParseExact(validUntilStr, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            }

            // The code covers these fields together with the salt or key. Editing any field, or
            // changing how they are combined, changes the expected code.
            string string_ToHash = HashManager.CreateHashableString(serial, licensedProdString, licensedTo, validUntil, saltOrPublicKey);

            byte[] bytes_ToHash = CryptoHandler.GetBytes(string_ToHash);

            CryptoHandler handler = new CryptoHandler();
            byte[] hashed_encrypted_standard_bytes = handler.EncryptOrDecrypt(bytes_ToHash, true);
            string hashed_encrypted_check = handler.ConvertToString(hashed_encrypted_standard_bytes);

            string actualLicenseString = lines[lines.GetUpperBound(0)].Trim();

            // The code is accepted if it matches the output for either flag value.
            if (hashed_encrypted_check != actualLicenseString)
            {
                hashed_encrypted_standard_bytes = handler.EncryptOrDecrypt(bytes_ToHash, false);
                hashed_encrypted_check = handler.ConvertToString(hashed_encrypted_standard_bytes);

                if (hashed_encrypted_check != actualLicenseString)
                {

                    errBld.AppendLine("The license given was invalid.");
                    return false;
                }
                
            }

            return true;
        }

        private static bool CheckSanity(string[] lines, StringBuilder errBld)
        {
            if (!lines[3].Contains("/") || !lines[3].Contains("."))
            {
                errBld.AppendLine("The account details are corrupt.");
                return false;
            }

            return true;
        }

        private static bool ValidateMachine(string[] lines, StringBuilder errBld)
        {
            string currMachine = machineName;
            string serverSpecifiedMachine = lines[2];

            if (currMachine != serverSpecifiedMachine)
            {
                errBld.AppendLine("The Machine name specified in the license doesn't match the name of the machine this application is installed on: " + machineName);
                return false;
            }

            return true;
        }

        private static bool ValidateValidUntil(string[] lines, StringBuilder errBld)
        {
            string validUntilString = GetValidUntilString(lines);
            DateTime validUntil;

            if (DateTime.TryParseExact(validUntilString, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out validUntil))
            {
                DateTime end = validUntil;
                DateTime now = DateTime.Now;

                // Expiry allows seven days of grace, so a license still validates for a week after
                // its end date.
                if (end < now.AddDays(-7))
                {
                    errBld.AppendLine("The licence validity period has expired.");
                    return false;
                }
                return true;
            }
            errBld.AppendLine("The licence validity could not be validated.");
            return false;
        }

        private static bool GetLicenseLineCount(string[] lines, StringBuilder errBld)
        {
            int lineCount = lines.Count();
            // Three lines is the minimum (product, serial, code), and five is the maximum.
            if (lineCount < 3 || lineCount > 5)
            {
                errBld.AppendLine("The license data was corrupt.");
                return false;
            }
            return true;
        }

        #endregion
    }
}
