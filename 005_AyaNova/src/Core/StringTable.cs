/*
 * Returns strings held in one byte array, which the static constructor fills once by passing a
 * manifest resource of this assembly through ResourceDecoder.DecodeResource. Each entry starts at
 * the given index with a length prefix, followed by that many bytes of UTF-16 text.
 */
using System.Reflection;
using System.Text;
using System.IO;


namespace Core
{
	internal class StringTable
	{
		internal static string GetString(int index)
		{
			int length = 0;
			// A clear top bit means a one-byte length; otherwise the flag bits are masked off and
			// the prefix is two or four big-endian bytes, e.g. 0x81 0x04 gives (1 << 8) | 4 = 260.
			if ((StringTable.stringBytes[index] & 128) == 0)
			{
				length = (int)StringTable.stringBytes[index];
				index++;
			}
			else if ((StringTable.stringBytes[index] & 64) == 0)
			{
				length = ((int)StringTable.stringBytes[index] & -129) << 8;
				length |= (int)StringTable.stringBytes[index + 1];
				index += 2;
			}
			else
			{
				length = ((int)StringTable.stringBytes[index] & -193) << 24;
				length |= (int)StringTable.stringBytes[index + 1] << 16;
				length |= (int)StringTable.stringBytes[index + 2] << 8;
				length |= (int)StringTable.stringBytes[index + 3];
				index += 4;
			}
			// A zero length returns an empty string without decoding.
			if (length < 1)
			{
				return string.Empty;
			}
			string text = Encoding.Unicode.GetString(StringTable.stringBytes, index, length);
			// Interning lets repeated lookups of one index share an instance.
			return string.Intern(text);
		}

		static StringTable()
		{
			if (StringTable.stringBytes == null)
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(executingAssembly.GetName().Name + executingAssembly.GetName().Name);
				StringTable.stringBytes = global::App.Resources.ResourceDecoder.DecodeResource(manifestResourceStream);
			}
		}

		internal static readonly byte[] stringBytes;
	}

}
