/*
 * Builds synthetic recordings byte by byte, loads them through RecFile and checks the header
 * fields, in-place and copy saves, dirty tracking, repair of unset times and failure on a short
 * file. xUnit makes a new instance for each test, so each gets its own temporary directory,
 * removed in Dispose. Every recording is a header followed by the same 1000 video bytes, which
 * every save must leave unchanged after the header.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace RecEditor {
	public class RecFileTests : IDisposable {
		string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		/// <summary>
		/// Byte values wrap modulo 256, for example i = 37 gives 259, stored as 3, so a shifted or
		/// truncated copy fails the comparison.
		/// </summary>
		byte[] video = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();

		public void Dispose() {
			Directory.Delete(dir, true);
		}

		// Writes a recording byte by byte at the header's offsets; shift is 4 in the Toshiba layout.
		string MakeRec(int shift, string serviceName, DateTime start, DateTime end) {
			// Unset bytes stay zero, so each text field ends at the NUL after its text.
			byte[] h = new byte[3708 + shift];
			Put(h, 0, "TFrc");
			Put16(h, 8, 90);
			Put(h, 28, serviceName);
			PutTime(h, 76 + shift, start);
			PutTime(h, 80 + shift, end);
			// The asserts expect the first 4 characters of the following text as Name and the rest
			// as Description.
			h[85 + shift] = 4;
			Put(h, 87 + shift, "NewsThe day's news");
			// 13 is the length of "Extended text".
			Put16(h, 362 + shift, 13);
			Put(h, 368 + shift, "Extended text");
			string path = Path.Combine(dir, "in.rec");
			File.WriteAllBytes(path, h.Concat(video).ToArray());
			return path;
		}

		static void Put(byte[] h, int at, string text) {
			Encoding.ASCII.GetBytes(text).CopyTo(h, at);
		}

		static void Put16(byte[] h, int at, int value) {
			h[at] = (byte)(value >> 8);
			h[at + 1] = (byte)value;
		}

		static void PutTime(byte[] h, int at, DateTime t) {
			// Days since 1858-11-17 as a big-endian 16-bit number, then hour and minute as plain
			// bytes; 2010-05-06 gives 55322.
			Put16(h, at, (t.Date - new DateTime(1858, 11, 17)).Days);
			h[at + 2] = (byte)t.Hour;
			h[at + 3] = (byte)t.Minute;
		}

		static RecFile Load(string path, RecFileType model) {
			RecFile file = new RecFile((int)model);
			file.Load(path);
			return file;
		}

		RecFile LoadStandard() {
			return Load(MakeRec(0, "BBC ONE", new DateTime(2010, 5, 6, 18, 30, 0), new DateTime(2010, 5, 6, 19, 0, 0)), RecFileType.TOPFIELD_TF5000);
		}

		[Theory]
		[InlineData(RecFileType.TOPFIELD_TF5000, 0)]
		[InlineData(RecFileType.TOSHIBA_HDDVR3000, 4)]
		public void OpensEachModelsLayout(RecFileType model, int shift) {
			RecFile file = Load(MakeRec(shift, "BBC ONE", new DateTime(2010, 5, 6, 18, 30, 0), new DateTime(2010, 5, 6, 19, 0, 0)), model);
			Assert.Equal("in", file.FileTitle);
			Assert.Equal("BBC ONE", file.ServiceName);
			Assert.Equal("News", file.Name);
			Assert.Equal("The day's news", file.Description);
			Assert.Equal("Extended text", file.ExtendedDescription);
			Assert.Equal(new DateTime(2010, 5, 6, 18, 30, 0), file.StartTime);
			Assert.Equal(new DateTime(2010, 5, 6, 19, 0, 0), file.EndTime);
		}

		[Fact]
		public void SavesInPlaceLeavingTheVideo() {
			RecFile file = LoadStandard();
			long length = new FileInfo(file.FileName).Length;
			file.Name = "Evening News";
			file.StartTime = new DateTime(2011, 2, 3, 20, 15, 0);
			file.EndTime = new DateTime(2011, 2, 3, 21, 45, 0);
			file.Save();
			byte[] bytes = File.ReadAllBytes(file.FileName);
			Assert.Equal(length, bytes.Length);
			// 3708 is the header length in the layout with no shift.
			Assert.Equal(video, bytes.Skip(3708));
			RecFile again = Load(file.FileName, RecFileType.TOPFIELD_TF5000);
			Assert.Equal("Evening News", again.Name);
			Assert.Equal("The day's news", again.Description);
			Assert.Equal(new DateTime(2011, 2, 3, 20, 15, 0), again.StartTime);
			Assert.Equal(new DateTime(2011, 2, 3, 21, 45, 0), again.EndTime);
		}

		[Fact]
		public void SavesAsACopyLeavingTheOriginal() {
			RecFile file = LoadStandard();
			byte[] original = File.ReadAllBytes(file.FileName);
			string copy = Path.Combine(dir, "copy.rec");
			file.Name = "Copy";
			file.Save(copy);
			Assert.Equal("copy", file.FileTitle);
			// Save As must write only the copy and leave the loaded file's bytes as they were.
			Assert.Equal(original, File.ReadAllBytes(Path.Combine(dir, "in.rec")));
			Assert.Equal(video, File.ReadAllBytes(copy).Skip(3708));
			Assert.Equal("Copy", Load(copy, RecFileType.TOPFIELD_TF5000).Name);
		}

		[Fact]
		public void UnsetTimesAreRepairedOnLoad() {
			// These times stand for unset values; the load is expected to replace them with
			// 2007-01-01 00:00 to 01:30.
			string path = MakeRec(0, "BBC ONE", new DateTime(1999, 12, 31, 23, 0, 0), new DateTime(2005, 1, 1));
			RecFile file = Load(path, RecFileType.TOPFIELD_TF5000);
			Assert.Equal(new DateTime(2007, 1, 1), file.StartTime);
			Assert.Equal(new DateTime(2007, 1, 1, 1, 30, 0), file.EndTime);
		}

		[Fact]
		public void DirtyOnlyOnARealChangeAndServiceNameIsCut() {
			RecFile file = LoadStandard();
			// Both values equal what was loaded, so IsDirty must stay false.
			file.Name = "News";
			file.StartTime = new DateTime(2010, 5, 6, 18, 30, 0);
			Assert.False(file.IsDirty);
			file.ServiceName = "A service name that is far too long";
			Assert.True(file.IsDirty);
			file.Save();
			Assert.False(file.IsDirty);
			// Only the first 24 characters of the service name survive the save.
			Assert.Equal("A service name that is f", Load(file.FileName, RecFileType.TOPFIELD_TF5000).ServiceName);
		}

		[Fact]
		public void NameAndDescriptionWorkBeforeLoad() {
			RecFile file = new RecFile((int)RecFileType.TOPFIELD_TF5000);
			file.Name = "News";
			file.Description = "The day's news";
			Assert.Equal("News", file.Name);
			Assert.Equal("The day's news", file.Description);
		}

		[Fact]
		public void AFileShorterThanTheHeaderFailsToLoad() {
			string path = Path.Combine(dir, "short.rec");
			// 3000 bytes is less than the 3708-byte header, so reading the header runs short and
			// throws EndOfStreamException.
			File.WriteAllBytes(path, File.ReadAllBytes(MakeRec(0, "BBC ONE", DateTime.Today, DateTime.Today)).Take(3000).ToArray());
			Assert.Throws<EndOfStreamException>(() => Load(path, RecFileType.TOPFIELD_TF5000));
		}
	}
}
