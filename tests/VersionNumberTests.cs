/*
 * Checks that VersionNumber parses three-part versions with optional prerelease and build
 * suffixes, and prints them back unchanged.
 */
using Xunit;

namespace Habanero.Licensing.Tests
{
    public class VersionNumberTests
    {
        [Theory]
        [InlineData("1.2.3")]
        [InlineData("2.1.0-beta")]
        [InlineData("2.1.0+7")]
        public void Parse_PrintsTheVersionBack(string input)
        {
            Assert.Equal(input, VersionNumber.Parse(input).ToString());
        }

        [Fact]
        public void CanParse_RefusesTooFewOrNonNumericParts()
        {
            Assert.True(VersionNumber.CanParse("2.1.0-beta+7"));
            // Too few parts, or parts that are not numbers, make CanParse return false.
            Assert.False(VersionNumber.CanParse("1.2"));
            Assert.False(VersionNumber.CanParse("a.b.c"));
        }
    }
}
