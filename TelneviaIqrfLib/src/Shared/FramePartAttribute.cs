using System;

namespace Telnevia.Iqrf.Lib.Shared
{
	/// <summary>
	/// Places a property in a DPA frame: its offset and the byte order of a multi-byte value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class FramePartAttribute : Attribute
	{
		public int Offset { get; private set; }
		public BinaryEncoding Encoding { get; private set; }

		public FramePartAttribute(int offset, BinaryEncoding encoding)
		{
			this.Offset = offset;
			this.Encoding = encoding;
		}
	}
}
