/*
 * Loads one embedded resource, decodes it once through ResourceDecoder in the static constructor,
 * and returns strings from the resulting byte array by offset. Each entry is a length prefix
 * followed by UTF-16 bytes.
 */
using System;
using System.Reflection;

namespace App.Resources
{
    internal static class StringTable
    {
        internal static readonly global::System.Byte[] StringData;
        
        static StringTable()
        {
            if (StringData == null)
            {
                System.Reflection.Assembly assembly = global::System.Reflection.Assembly.GetExecutingAssembly();
                
                // The resource name is the assembly's name written twice in a row.
                global::System.IO.Stream data = assembly.GetManifestResourceStream(assembly.GetName().Name + assembly.GetName().Name);
                StringData = ResourceDecoder.DecodeResource(data);
            }
        }
        
        /// <summary>
        /// The prefix is 1, 2 or 4 bytes, chosen by the top two bits of its first byte, and the
        /// length counts bytes, not characters. Example: first byte 0x85 then 0x10 gives (0x05
        /// &lt;&lt; 8) | 0x10 = 1296 bytes, read from offset + 2.
        /// </summary>
        internal static string ReadString(int offset)
        {
            int length = 0;
            if ((StringData[offset] & 0x80) == 0)
            {
                length = StringData[offset];
                offset++;
            }
            else if ((StringData[offset] & 0x40) == 0)
            {
                length = (StringData[offset++] & 0x7f) << 8;
                length |= StringData[offset++];
            }
            else
            {
                length = (StringData[offset++] & 0x3f) << 24;
                length |= StringData[offset++] << 16;
                length |= StringData[offset++] << 8;
                length |= StringData[offset++];
            }
            if (length < 1)
                return string.Empty;
            string value = System.Text.Encoding.Unicode.GetString(StringData, offset, length);
            // Interning makes repeated reads of equal text return the same string instance.
            return string.Intern(value);
        }
    }

}
