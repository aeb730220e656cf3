using System;
using System.Text;

namespace RecEditor {
	/// <summary>
	/// One field of the header at a time, either read into the value or written from it.
	/// </summary>
	public interface ISerializer {
		void Serialize(ref string value, int length);
		void Serialize(ref ushort value);
		void Serialize(ref uint value);
		void Serialize(ref byte value);
		void Serialize(ref byte[] value, int length);
	}

	class SerializeReader : ISerializer {
		// One byte per character, so a text field's width in characters is its width in bytes.
		internal static readonly Encoding latin1 = Encoding.GetEncoding(28591);
		EndianBinaryReader reader;

		public SerializeReader(EndianBinaryReader reader) {
			this.reader = reader;
		}

		public void Serialize(ref string value, int length) {
			// The text ends at its first NUL; the rest of the field is padding.
			value = latin1.GetString(reader.ReadBytes(length)).Split('\0')[0];
		}

		public void Serialize(ref ushort value) {
			value = reader.ReadUInt16();
		}

		public void Serialize(ref uint value) {
			value = reader.ReadUInt32();
		}

		public void Serialize(ref byte value) {
			value = reader.ReadByte();
		}

		public void Serialize(ref byte[] value, int length) {
			value = reader.ReadBytes(length);
		}
	}

	class SerializeWriter : ISerializer {
		EndianBinaryWriter writer;

		public SerializeWriter(EndianBinaryWriter writer) {
			this.writer = writer;
		}

		public void Serialize(ref string value, int length) {
			// Padded with NULs to the field's width.
			byte[] bytes = new byte[length];
			SerializeReader.latin1.GetBytes(value, 0, Math.Min(value.Length, length), bytes, 0);
			writer.Write(bytes);
		}

		public void Serialize(ref ushort value) {
			writer.Write(value);
		}

		public void Serialize(ref uint value) {
			writer.Write(value);
		}

		public void Serialize(ref byte value) {
			writer.Write(value);
		}

		public void Serialize(ref byte[] value, int length) {
			writer.Write(value);
		}
	}
}
