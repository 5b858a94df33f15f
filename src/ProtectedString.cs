using System;

namespace Habanero.Licensing
{
    public partial class ProtectedString
    {
        // in order to make it a little tricky to decipher
        // the string in memory by setting the salt for each
        // character in the string, not using one salt value through
        // the length of the string

        // this class has performance implications
        // because of the fact that the per character salt
        // is cyclical, splitting the salt array and the char to integer array,
        // then adding results in the alphanumeric string (char) time increases
        // significantly with long strings

        private long[] store;
        private long[] salt;

        public ProtectedString(string value)
        {
            GenerateSalt();
            Value = value;
        }

        private void GenerateSalt() 
        {
            Random saltGen = new Random();
            // Between 5 and 9 offsets, each in -100 to 99.
            salt = new long[saltGen.Next(5,10)];
            for (int i = 0; i < salt.Length; i++)
            {
                salt[i] = saltGen.Next(-100, 100);
            }
        }

        public string Value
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

        private void WriteValue(string value)
        {
            int saltArrayPtr = 0;
            // A null value throws here. An empty string stores an empty array and reads back as
            // empty.
            char[] chars = value.ToCharArray();
            store = new long[chars.Length];
            for(int i=0; i<chars.Length; i++)
            {
               // Offsets repeat cyclically, so with 5 offsets the sixth character uses offset 0
               // again. ReadValue must walk them in the same order.
               store[i] = chars[i] + salt[saltArrayPtr];
                saltArrayPtr++;
                if (saltArrayPtr == salt.Length)
                {
                    saltArrayPtr = 0;
                }
            }
        }

        private string ReadValue()
        {
            int saltArrayPtr = 0;
            char[] chars = new char[store.Length];
            for (int i = 0; i < store.Length; i++)
            {
                // Subtracting the same offset recovers the character. For example, 'A' (65) with
                // offset -3 is stored as 62.
                chars[i] = (char)(store[i] - salt[saltArrayPtr]);
                saltArrayPtr++;
                if (saltArrayPtr == salt.Length)
                {
                    saltArrayPtr = 0;
                }
            }
            return new string(chars);
        }
    }
}
