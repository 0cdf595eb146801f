using System;
using System.IO;
using System.Text;

namespace Evvilix.Sys.Lib.Log
{
	
	/// <summary>
	/// A memory log writer
	/// </summary>
	public class MemoryWriter : TextWriter
	{
		readonly StringBuilder m_stringBuilder;

		/// <summary>
		/// Constructor
		/// </summary>
		public MemoryWriter()
			: this(51200)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public MemoryWriter(int size)
		{
			// The maximum capacity allowed for the new instance.
			if (size < 16) {size = 16;}

			// The builder starts at 16 chars and is capped at size, at least 16. The default cap
			// is 51200 chars.
			m_stringBuilder = new StringBuilder(16, size);
		}

		/// <summary>
		/// Encoding
		/// </summary>
		public override Encoding Encoding
		{
			get
			{
				return Encoding.UTF8;
			}
		}

		/// <summary>
		/// Writes a character into buffer
		/// </summary>
		public override void Write(char value)
		{
			// When full, about a tenth of the oldest text is dropped, and at least the marker
			// length plus 1. The "[...]" marker then goes at the front. With a cap of 51200, 5120
			// chars are removed.
			if (m_stringBuilder.MaxCapacity == m_stringBuilder.Length)
			{
				string marker = "[...]"+NewLine;
                // With a cap of 16, one tenth is 1, so marker.Length+1 is removed instead. This
                // leaves room for the marker and the new char.
                m_stringBuilder.Remove(0, Math.Min(m_stringBuilder.Length, Math.Max(m_stringBuilder.MaxCapacity/10, marker.Length + 1)));
				m_stringBuilder.Insert(0, marker);
			}

			m_stringBuilder.Append(value);
		}

		/// <summary>
		/// Returns a whole buffer as a string
		/// </summary>
		public override string ToString()
		{
			return m_stringBuilder.ToString();
		}

	}
}
