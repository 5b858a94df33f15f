/*
 * Holds a major.minor.patch version with optional prerelease and build labels, keeping the numbers
 * in ProtectedInteger and the labels in ProtectedString, so every read and write goes through
 * their Value property. CanParse only checks that the first three pieces split on '.', '-' or '+'
 * are integers. Parse assumes that check passed, reads the three numbers, then finds the '-' and
 * '+' suffixes by position and hands each to ParsePiece. ToString rebuilds the text and leaves out
 * empty labels.
 */
using System;

namespace Habanero.Licensing
{
    public partial class VersionNumber
    {
        public ProtectedInteger Major;
        public ProtectedInteger Minor;
        public ProtectedInteger Patch;
        public ProtectedString Prerelease;
        public ProtectedString Build;

        public VersionNumber(int major, int minor, int patch, string prerelease, string build)
        {
            Major = new ProtectedInteger(major);
            Minor = new ProtectedInteger(minor);
            Patch = new ProtectedInteger(patch);
            Prerelease = new ProtectedString(prerelease);
            Build = new ProtectedString(build);
        }

        // 0.0.0 with empty prerelease and build, for Parse to fill in
        private VersionNumber()
            : this(0, 0, 0, String.Empty, String.Empty)
        {
        }

        // convert to string

        public override string ToString()
        {
            string prerelease = String.IsNullOrEmpty(this.Prerelease.Value)
                          ? String.Empty
                          : "-" + this.Prerelease.Value;

            string build = String.IsNullOrEmpty(this.Build.Value)
                      ? String.Empty
                      : "+" + this.Build.Value;

            // For example 1, 2, 3 with prerelease "beta" and an empty build gives "1.2.3-beta".
            return this.Major.Value + "." + this.Minor.Value + "." + this.Patch.Value + prerelease + build;
        }

        // validate can be converted

        public static bool CanParse(string input)
        {
            bool canParse = true;
            int output;
            // With a limit of five pieces, "1.2" gives two parts and fails, while "1.2.3-beta"
            // gives four parts and passes; anything after the third piece is not checked.
            string[] parts = input.Split(new[] { '.', '-', '+' }, 5);

            if (parts.Length >= 1) canParse = canParse && int.TryParse(parts[0], out output);
            if (canParse && parts.Length >= 2) canParse = canParse && int.TryParse(parts[1], out output);
            if (canParse && parts.Length >= 3) canParse = canParse && int.TryParse(parts[2], out output);
            if (canParse) return parts.Length >= 3;
            return false;
        }

        // parse from string

        public static VersionNumber Parse(string input)
        {
            VersionNumber result = new VersionNumber();

            // The limit of four leaves everything after the patch number unsplit in the last part;
            // input with fewer than three parts makes the indexing below throw.
            string[] parts = input.Split(new[] { '.', '-', '+' }, 4);

            result.Major.Value = int.Parse(parts[0]);
            result.Minor.Value = int.Parse(parts[1]);
            result.Patch.Value = int.Parse(parts[2]);

            // pre-release and build parts seem to be optional

            int position = parts[0].Length + parts[1].Length + parts[2].Length + 2; // (main parts + two "." separators)

            // position is the index just past the patch number: for "1.2.3-beta+7" it is 1+1+1+2 =
            // 5, the '-', and anything from there on is a suffix.
            if (position < input.Length)
            {
                // LastIndexOfAny searches backward from position, so a suffix that starts with '.'
                // instead of a sign finds nothing and is ignored.
                if (input.LastIndexOfAny(new[] { '-', '+' }, position) > 0)
                {
                    int endOfCurrentPiece = input.IndexOfAny(new char[] { '-', '+' }, position);

                    // Does the prerelease exist after the current piece? - If so we want to parse it independantly of the current piece
                    int nextPieceStart = input.IndexOfAny(new char[] { '-', '+' }, endOfCurrentPiece + 1);

                    // For "1.2.3-beta+7" the first sign is at 5 and the next at 10, so "+7" is
                    // parsed here, and "-beta" (the substring from 5 of length 5) is parsed below.
                    if (nextPieceStart > 0)
                    {
                        // parse out the next piece
                        ParsePiece(result, input.Substring(nextPieceStart));
                    }
                    else
                    {
                        nextPieceStart = input.Length;
                    }
                    ParsePiece(result, input.Substring(endOfCurrentPiece, nextPieceStart - endOfCurrentPiece));
                }
            }
            return result;
        }

        /// <summary>
        /// Assigns by the leading sign and drops it; a piece starting with anything else changes
        /// nothing.
        /// </summary>
        private static void ParsePiece(VersionNumber result, string s)
        {
            if (s.StartsWith("-"))
            {
                result.Prerelease.Value = s.Substring(1);
            }
            if (s.StartsWith("+"))
            {
                result.Build.Value = s.Substring(1);
            }
        }
    }
}
