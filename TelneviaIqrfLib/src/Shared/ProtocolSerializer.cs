using System;
using System.Reflection;

namespace Telnevia.Iqrf.Lib.Shared
{
	/// <summary>
	/// Writes and reads the FramePart properties of requests and responses, inherited ones too.
	/// Parts are byte, UInt16, byte-sized enums and byte[] (as long as the instance's array).
	/// </summary>
	public static class ProtocolSerializer
	{
		/// <summary>
		/// Returns the frame's length, the end of its farthest part.
		/// </summary>
		public static int Serialize(byte[] buffer, int offset, object source)
		{
			int length = 0;
			foreach (var property in source.GetType().GetProperties()) {
				var part = property.GetCustomAttribute<FramePartAttribute>();
				if (part == null)
					continue;
				int position = offset + part.Offset;
				var value = property.GetValue(source);
				if (value is byte[] bytes) {
					Buffer.BlockCopy(bytes, 0, buffer, position, bytes.Length);
					length = Math.Max(length, part.Offset + bytes.Length);
				}
				else if (value is UInt16 word) {
					BinaryParser.SetUInt16ToBuffer(buffer, position, part.Encoding, word);
					length = Math.Max(length, part.Offset + 2);
				}
				else {
					buffer[position] = Convert.ToByte(value);
					length = Math.Max(length, part.Offset + 1);
				}
			}
			return length;
		}

		public static T Deserialize<T>(byte[] buffer, int offset)
		{
			object target = Activator.CreateInstance<T>();
			Deserialize(buffer, offset, target);
			return (T)target;
		}

		public static void Deserialize(byte[] buffer, int offset, object target)
		{
			foreach (var property in target.GetType().GetProperties()) {
				var part = property.GetCustomAttribute<FramePartAttribute>();
				if (part == null)
					continue;
				int position = offset + part.Offset;
				var type = property.PropertyType;
				if (type == typeof(byte[])) {
					var bytes = (byte[])property.GetValue(target);
					Buffer.BlockCopy(buffer, position, bytes, 0, bytes.Length);
				}
				else if (type == typeof(UInt16)) {
					property.SetValue(target, BinaryParser.GetUInt16FromBuffer(buffer, position, part.Encoding));
				}
				else if (type.IsEnum) {
					property.SetValue(target, Enum.ToObject(type, buffer[position]));
				}
				else {
					property.SetValue(target, buffer[position]);
				}
			}
		}
	}
}
