/*
 * Helpers from Alralor.Common that the sync manager calls: reading a SecureString back into
 * characters, wiping a string's characters in place, and copying a DataSet.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Alralor.Common
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the plain characters of the secure string; the unmanaged copy made to read
        /// them is zeroed and freed before returning.
        /// </summary>
        public static StringBuilder Decrypt(this SecureString secureString)
        {
            IntPtr unmanaged = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                StringBuilder builder = new StringBuilder(secureString.Length);
                for (int i = 0; i < secureString.Length; i++)
                {
                    builder.Append((char)Marshal.ReadInt16(unmanaged, i * 2));
                }
                return builder;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanaged);
            }
        }

        /// <summary>
        /// Overwrites the string's own characters with '\0', so its value does not stay in memory.
        /// </summary>
        public static unsafe void Zero(this string value)
        {
            fixed (char* characters = value)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    characters[i] = '\0';
                }
            }
        }

        /// <summary>
        /// Returns an independent copy of the set with its schema, rows and their row states.
        /// </summary>
        public static DataSet DeepClone(this DataSet dataSet)
        {
            return dataSet.Copy();
        }
    }
}
