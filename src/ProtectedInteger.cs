using System;

namespace Habanero.Licensing
{
    public partial class ProtectedInteger
    {
        // In an attempt to obfuscate an integer value
        // instead of holding the number in memory as it is
        // this class will attempt to apply a random salt to the value
        // Thus it will be more difficult to find the actual
        // value in memory as the number in memory is different to
        // the number that has been set.

        // This class does however have performance implications
        // if it is used in the wrong context.
        // With the decreased performance this class does however make
        // it much harder to read the value in memory.
        // Depending on the secure requirements of a particular
        // project this class may be useful.

        private long mystore;
        /// <summary>
        /// Offset in -100 to 99, chosen once per instance. Reads subtract the same offset, so Value
        /// round-trips.
        /// </summary>
        private long salt;

        public ProtectedInteger(int value)
        {
            GenerateSalt();
            Value = value;
        }

        private void GenerateSalt()
        {
            Random saltGen = new Random();
            salt = saltGen.Next(-100, 100);
        }

        public int Value
        {
            get
            {
                return ReadValue();
            }
            set
            {
                WriteValue(value);
            }
        }

        private void WriteValue(int value)
        {
            // Stored as long, so adding the offset to int.MaxValue cannot overflow. For example, 5
            // with salt -3 is stored as 2.
            this.mystore = value + salt;
        }

        private int ReadValue()
        {
            return (int)(this.mystore - salt);
        }
    }
}
