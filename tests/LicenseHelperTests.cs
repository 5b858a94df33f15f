/*
 * Runs LicenseHelper.ValidateLicense end to end on temporary license files, checking either the
 * fields it returns or the LicenseException message it throws. WriteLicense builds each file as
 * the checker reads it: one "Key: value" line per field, then a code made by CryptoHandler from
 * the HashManager string of the same fields and the salt. Dispose deletes every file a test wrote.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Habanero.Licensing.Tests
{
    // LicenseHelper keeps the license path in static fields, so its tests stay in this one class
    public class LicenseHelperTests : IDisposable
    {
        private const string Salt = "test salt";
        private const string Product = "Ledger Pro 2.1.0-beta+7";
        private readonly List<string> files = new List<string>();

        public void Dispose()
        {
            files.ForEach(File.Delete);
        }

        #region Helpers

        // Writes a license whose code is made from its lines and the salt, as the license's issuer does
        private string WriteLicense(bool encrypt, string product, string serial, string licensedTo = null, DateTime? validUntil = null)
        {
            // Product comes first and serial second, and the optional lines are added only when
            // given, so a call without them writes a three-line license.
            List<string> lines = new List<string> { "LicensedProd: " + product, "Serial: " + serial };
            if (licensedTo != null) lines.Add("LicensedTo: " + licensedTo);
            if (validUntil != null) lines.Add("ValidUntil: " + validUntil.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));

            CryptoHandler handler = new CryptoHandler();
            // The hash string puts serial before product, unlike the file. For SN-0002 with no
            // holder or date it is "SN-0002|Ledger Pro 2.1.0-beta+7|||test salt".
            byte[] bytes = CryptoHandler.GetBytes(HashManager.CreateHashableString(serial, product, licensedTo, validUntil, Salt));
            // With encrypt false the decrypted hash is stored instead, and the three-line test
            // expects that code to be accepted as well.
            lines.Add(handler.ConvertToString(handler.EncryptOrDecrypt(bytes, encrypt)));
            return WriteLines(lines.ToArray());
        }

        private string WriteLines(params string[] lines)
        {
            string path = Path.GetTempFileName();
            files.Add(path);
            File.WriteAllLines(path, lines);
            return path;
        }

        private static void AssertRefused(string path, string salt, string message)
        {
            LicenseException exception = Assert.Throws<LicenseException>(() => LicenseHelper.ValidateLicense(path, salt));
            Assert.Contains(message, exception.Message);
        }

        #endregion

        [Fact]
        public void ValidateLicense_FiveLineLicense_ReturnsEveryField()
        {
            // a day above 12 only reads as dd/MM/yyyy
            DateTime validUntil = new DateTime(2099, 12, 31);
            string path = WriteLicense(true, Product, "SN-0001", "Jane Doe", validUntil);

            LicenseInformation info = LicenseHelper.ValidateLicense(path, Salt);

            // The product line splits at its last space, so the name is "Ledger Pro" and the
            // version is "2.1.0-beta+7", with its prerelease and build parts.
            Assert.Equal("Ledger Pro", info.Product.ProductName);
            Assert.Equal("beta", info.Product.Version.Prerelease.Value);
            Assert.Equal("7", info.Product.Version.Build.Value);
            Assert.Equal("2.1.0-beta+7", info.Product.Version.ToString());
            Assert.Equal("SN-0001", info.Serial);
            Assert.Equal("Jane Doe", info.LicensedTo);
            Assert.Equal(validUntil, info.ValidUntil);
            // The fifth line, at index 4, holds the code, and it is returned exactly as written.
            Assert.Equal(File.ReadAllLines(path)[4], info.LicenseCode);
        }

        [Fact]
        public void ValidateLicense_ThreeLineLicenseWithDecryptedCode_IsValid()
        {
            LicenseInformation info = LicenseHelper.ValidateLicense(WriteLicense(false, Product, "SN-0002"), Salt);

            Assert.Equal("SN-0002", info.Serial);
            Assert.Null(info.LicensedTo);
            Assert.Null(info.ValidUntil);
        }

        [Fact]
        public void ValidateLicense_ChangedLineOrOtherSalt_IsRefused()
        {
            string path = WriteLicense(true, Product, "SN-0003", "Jane Doe", new DateTime(2099, 12, 31));
            // A different salt changes the hashed string, so the stored code no longer matches.
            AssertRefused(path, "another salt", "The license given was invalid.");

            string[] lines = File.ReadAllLines(path);
            // Index 2 is the LicensedTo line, and editing it without a new code must be refused as
            // well.
            lines[2] = "LicensedTo: John Doe";
            File.WriteAllLines(path, lines);
            AssertRefused(path, Salt, "The license given was invalid.");
        }

        [Fact]
        public void ValidateLicense_ExpiredBeyondGrace_IsRefused()
        {
            // Eight days past ValidUntil is refused while three days past is still accepted, so
            // the checker allows some grace after expiry.
            AssertRefused(WriteLicense(true, Product, "SN-0004", "Jane Doe", DateTime.Today.AddDays(-8)), Salt, "The licence validity period has expired.");

            Assert.NotNull(LicenseHelper.ValidateLicense(WriteLicense(true, Product, "SN-0004", "Jane Doe", DateTime.Today.AddDays(-3)), Salt));
        }

        [Theory]
        [InlineData(2)]
        [InlineData(6)]
        public void ValidateLicense_TooFewOrTooManyLines_IsRefusedAsCorrupt(int lineCount)
        {
            // A complete five-line license plus one extra line: taking 2 lines gives too few and
            // taking 6 gives too many.
            string[] lines = { "LicensedProd: " + Product, "Serial: SN-0005", "LicensedTo: Jane Doe", "ValidUntil: 31/12/2099", "code", "more" };

            AssertRefused(WriteLines(lines.Take(lineCount).ToArray()), Salt, "The license data was corrupt.");
        }

        [Fact]
        public void ValidateLicense_ProductWithoutVersion_IsRefused()
        {
            // "2.1" has only two parts, which VersionNumber refuses, so the product line cannot be
            // parsed. Only the throw is checked, not its message.
            string path = WriteLicense(true, "Ledger Pro 2.1", "SN-0006");

            Assert.Throws<LicenseException>(() => LicenseHelper.ValidateLicense(path, Salt));
        }

        [Fact]
        public void ValidateLicense_FailPercentage100_SkipsTheCheck()
        {
            string path = WriteLines("LicensedProd: " + Product, "Serial: SN-0007");

            // With a fail percentage of 100 the call returns null, even for this two-line file
            // that would otherwise be corrupt.
            Assert.Null(LicenseHelper.ValidateLicense(path, Salt, 100));
        }

        [Fact]
        public void ToString_SavedAsLicense_ValidatesToTheSameFields()
        {
            LicenseInformation info = LicenseHelper.ValidateLicense(WriteLicense(true, Product, "SN-0008", "Jane Doe", new DateTime(2099, 12, 31)), Salt);

            // The whole ToString text is written as one WriteLines entry, so any line breaks
            // inside it become the file's lines.
            LicenseInformation again = LicenseHelper.ValidateLicense(WriteLines(info.ToString()), Salt);

            Assert.Equal(info.ValidUntil, again.ValidUntil);
            Assert.Equal(info.ToString(), again.ToString());
        }

        [Fact]
        public void ValidateLicense_TypeAfterPath_ReadsTheLicenseBesideTheAssembly()
        {
            Assembly assembly = typeof(LicenseHelperTests).Assembly;
            string besideAssembly = Path.Combine(Path.GetDirectoryName(assembly.Location), assembly.GetName().Name + ".lic.txt");
            // Validating by path first checks that the type overload still reads the file beside
            // the assembly and not the last path used.
            LicenseHelper.ValidateLicense(WriteLicense(true, Product, "SN-0009"), Salt);
            files.Add(besideAssembly);
            // This file has only two lines, so the corrupt result shows the call read this file
            // and not the valid one above.
            File.WriteAllLines(besideAssembly, new[] { "LicensedProd: " + Product, "Serial: SN-0009" });

            LicenseException exception = Assert.Throws<LicenseException>(() => LicenseHelper.ValidateLicense(typeof(LicenseHelperTests), Salt));

            Assert.Contains("The license data was corrupt.", exception.Message);
        }
    }
}
