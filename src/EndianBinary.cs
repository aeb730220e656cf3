using System.IO;

namespace RecEditor {
	/// <summary>
	/// Reads numbers big-endian, most significant byte first, as the recorder stores them.
	/// </summary>
	class EndianBinaryReader : BinaryReader {
		public EndianBinaryReader(Stream stream) : base(stream) {
		}

		public override byte[] ReadBytes(int count) {
			byte[] bytes = base.ReadBytes(count);
			if (bytes.Length < count) throw new EndOfStreamException();
			return bytes;
		}

		public override ushort ReadUInt16() {
			byte[] b = ReadBytes(2);
			return (ushort)(b[0] << 8 | b[1]);
		}

		public override uint ReadUInt32() {
			byte[] b = ReadBytes(4);
			return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
		}
	}

	/// <summary>
	/// Writes numbers big-endian, the inverse of EndianBinaryReader.
	/// </summary>
	class EndianBinaryWriter : BinaryWriter {
		public EndianBinaryWriter(Stream stream) : base(stream) {
		}

		public override void Write(ushort value) {
			Write((byte)(value >> 8));
			Write((byte)value);
		}

		public override void Write(uint value) {
			Write((ushort)(value >> 16));
			Write((ushort)value);
		}
	}
}
