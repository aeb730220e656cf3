/*
 * Reads, edits and rewrites the fixed-layout header at the start of a recording file, leaving the
 * rest of the file as it was. RecFile opens the file and has RecHeader.Serialize pull every field
 * through a reader. It then exposes the editable fields with change tracking, and on save pushes
 * the same fields back through a writer over the start of the file. Both directions share one
 * Serialize call sequence, so that sequence is the file layout. Dates are stored as Modified
 * Julian Day numbers plus hour and minute bytes, converted by MJD.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace RecEditor {
	static class MJD {
		/// <summary>
		/// Converts a Modified Julian Day to a Gregorian date. Adding 2400001 gives the Julian day
		/// number, and months are then counted from March, so j/10 is 1 for January and February
		/// and rolls them into the next year. For mjd 54101: q is 2486146, k is 306 and j is 10,
		/// giving day 1, month 1, year 2007.
		/// </summary>
		public static void ExtractMJD(ushort mjd, out int year, out int month, out int day) {
			int q = mjd + 2400001 + 32044;
			int n = (4*q+3) / 146097;
			int m = q - n*146097/4;
			int l = (4*m+3) / 1461;
			int k = m - 1461*l/4;
			int j = (5*k+2) / 153;
			day = k - (153*j+2)/5 + 1;
			month = j + 3 - 12*(j/10);
			year = n*100 + l - 4800 + j/10;
		}

		/// <summary>
		/// Inverse of ExtractMJD: the Julian day number formula with March as month zero, minus
		/// 2400001. For 2007-01-01: a is 1, y is 6806, m is 10 and jd is 2454102, giving 54101. The
		/// ushort cast keeps only the low 16 bits, so dates outside MJD 0 to 65535 wrap.
		/// </summary>
		public static ushort MakeMJD(int year, int month, int day) {
			int a = (14 - month)/12;
			int y = year + 4800 - a;
			int m = month + 12*a - 3;
			int jd = day + (153*m+2)/5 + y*365 + y/4 - y/100 + y/400 - 32045;
			return (ushort)(jd - 2400001);
		}
	}

	/// <summary>
	/// Holds each header field in on-disk order; the unk fields are kept only so they can be
	/// written back as they were read.
	/// </summary>
	public class RecHeader {
		private int type;

		private string id;
		private ushort version;
		private ushort resv;
		private ushort duration;
		private ushort serviceNumber;
		private ushort serviceType;
		private uint tunerInfo;
		private ushort serviceId;
		private ushort PMTPID;
		private ushort PCRPID;
		private ushort videoPID;
		private ushort audioPID;
		private string serviceName;

		private byte[] unk3;
		private byte UHFChannel;
		private byte bandwidth;
		private byte unk4;
		private uint frequency;
		private ushort transportStreamID;
		private ushort unk5;
		private ushort orgNetID;
		private ushort unk6;
		private ushort unk7;

		private byte durationHour;
		private byte durationMin;
		private uint eventId;
		private ushort startTimeMJD;
		private byte startTimeHour;
		private byte startTimeMin;
		private ushort endTimeMJD;
		private byte endTimeHour;
		private byte endTimeMin;
		private byte unk8;
		/// <summary>
		/// Splits eventText: its first eventNameLength characters are the name, and the rest is the
		/// description.
		/// </summary>
		private byte eventNameLength;
		private byte parentalRating;
		private string eventText; // eventName + eventText
		private byte[] unk9;

		private ushort exEventTextLength;
		private uint exEventId;
		private string exEventText;
		private byte[] unk10;

		private byte[] bookmark;
		private uint resume;
		private byte[] unk11;

		/// <summary>
		/// The times go through their setters so the MJD, hour and minute fields of a new header
		/// hold a valid date.
		/// </summary>
		public RecHeader(int modelId) {
			type = modelId;
			id = "TFrc";
			version = 0x5010;
			eventText = "";
			StartTime = new DateTime(2007, 1, 1);
			EndTime = new DateTime(2007, 1, 1);
		}

		public string ServiceName {
			get { return serviceName; }
			set {
				if (value == null) value = "";
				if (value.Length > 24) value = value.Remove(24);
				serviceName = value;
			}
		}

		public string Name {
			get { return eventText.Substring(0, eventNameLength); }
			set {
				if (value == null) value = "";
				if (value.Length > 255) value = value.Remove(255);
				// Description is read here, before eventNameLength changes, so it still returns
				// the old text after the old name. The joined text is capped at 256 characters,
				// which can cut the description.
				string fullString = value + Description;
				int len = Math.Min(fullString.Length, 256);
				eventText = fullString.Substring(0, len);
				// The name was cut to 255 characters above, so its length fits the byte.
				eventNameLength = (byte)value.Length;
			}
		}

		public string Description {
			get { return eventText.Substring(eventNameLength); }
			set {
				if (value == null) value = "";
				// Rebuilds eventText with the current name in front; eventNameLength stays valid
				// because the name keeps its length.
				string fullString = Name + value;
				int len = Math.Min(fullString.Length, 256);
				eventText = fullString.Substring(0, len);
			}
		}

		public string ExtendedDescription {
			get { return exEventText; }
			set {
				if (value == null) value = "";
				// The text is cut to 1023 characters, and the length field is kept equal to the
				// stored text length.
				exEventTextLength = (ushort)Math.Min(value.Length, 1023);
				exEventText = value.Substring(0, exEventTextLength);
			}
		}

		public DateTime StartTime {
			get {
				int year, month, day;
				MJD.ExtractMJD(startTimeMJD, out year, out month, out day);
				return new DateTime(year, month, day, startTimeHour, startTimeMin, 0);
			}
			set {
				// Seconds and smaller parts are dropped, since only the hour and minute are
				// stored.
				startTimeMJD = MJD.MakeMJD(value.Year, value.Month, value.Day);
				startTimeHour = (byte)value.Hour;
				startTimeMin = (byte)value.Minute;
			}
		}

		public DateTime EndTime {
			get {
				int year, month, day;
				MJD.ExtractMJD(endTimeMJD, out year, out month, out day);
				return new DateTime(year, month, day, endTimeHour, endTimeMin, 0);
			}
			set {
				endTimeMJD = MJD.MakeMJD(value.Year, value.Month, value.Day);
				endTimeHour = (byte)value.Hour;
				endTimeMin = (byte)value.Minute;
			}
		}

		/// <summary>
		/// One call sequence both reads and writes, so this order and each fixed width define the
		/// header layout; changing any of them moves every later field in the file. read is true
		/// only on load and enables the fix-ups at the end.
		/// </summary>
		public void Serialize(ISerializer s, bool read) {
			s.Serialize(ref id, 4);
			s.Serialize(ref version);
			s.Serialize(ref resv);
			s.Serialize(ref duration);
			s.Serialize(ref serviceNumber);
			s.Serialize(ref serviceType);
			s.Serialize(ref tunerInfo);
			s.Serialize(ref serviceId);
			s.Serialize(ref PMTPID);
			s.Serialize(ref PCRPID);
			s.Serialize(ref videoPID);
			s.Serialize(ref audioPID);
			s.Serialize(ref serviceName, 24);

			// The Toshiba model has four more bytes here, so each field after this point sits four
			// bytes further on.
			if (type == (int)RecFileType.TOSHIBA_HDDVR3000) s.Serialize(ref unk3, 5);
			else s.Serialize(ref unk3, 1);
			s.Serialize(ref UHFChannel);
			s.Serialize(ref bandwidth);
			s.Serialize(ref unk4);
			s.Serialize(ref frequency);
			s.Serialize(ref transportStreamID);
			s.Serialize(ref unk5);
			s.Serialize(ref orgNetID);
			s.Serialize(ref unk6);
			s.Serialize(ref unk7);

			s.Serialize(ref durationHour);
			s.Serialize(ref durationMin);
			s.Serialize(ref eventId);
			s.Serialize(ref startTimeMJD);
			s.Serialize(ref startTimeHour);
			s.Serialize(ref startTimeMin);
			s.Serialize(ref endTimeMJD);
			s.Serialize(ref endTimeHour);
			s.Serialize(ref endTimeMin);
			s.Serialize(ref unk8);
			s.Serialize(ref eventNameLength);
			s.Serialize(ref parentalRating);
			s.Serialize(ref eventText, 257);
			s.Serialize(ref unk9, 18);

			s.Serialize(ref exEventTextLength);
			s.Serialize(ref exEventId);
			s.Serialize(ref exEventText, 1024);
			s.Serialize(ref unk10, 8);

			s.Serialize(ref bookmark, 256);
			s.Serialize(ref resume);
			s.Serialize(ref unk11, 2048);

			if (read) {
				// Raises a lower version to 0x5010 for the Toshiba model or to 0x5000 otherwise; a
				// higher version is kept.
				version = Math.Max(version, type == (int)RecFileType.TOSHIBA_HDDVR3000 ? (ushort)0x5010 : (ushort)0x5000);
				// Some files need to be sanitised
				if (StartTime < new DateTime(2000, 1, 1)) {
					StartTime = new DateTime(2007, 1, 1);
				}
				// The start is fixed first because an end before 2000, or before the start, is
				// rebuilt from the start plus duration, taken as minutes.
				if (EndTime < new DateTime(2000, 1, 1) || EndTime < StartTime) {
					EndTime = StartTime.AddMinutes(duration);
				}
				if (durationHour==0 && durationMin==0) {
					// Splits duration into the hour and minute bytes; for 95 this gives 1 and 35.
					durationHour = (byte)(duration/60);
					durationMin = (byte)(duration%60);
				}
			}
		}
	}

	/// <summary>
	/// Ties one header to the file it came from and tracks whether it was edited since the last
	/// load or save.
	/// </summary>
	class RecFile {
		RecHeader header;
		string filename;
		bool isDirty;

		public RecFile(int modelId) {
			header = new RecHeader(modelId);
		}

		public bool Load(string filename) {
			// Only the header is read, from the start of the file, and the stream is closed before
			// the flag and name are updated.
			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			using (EndianBinaryReader reader = new EndianBinaryReader(fs))
			{
				header.Serialize(new SerializeReader(reader), true);
			}
			this.filename = filename;
			this.isDirty = false;
			return true;
		}

		public bool Save(string filename) {
			// The whole source is copied first, unless it is the same file, so the video data
			// travels with it. Only the header is then rewritten in the copy.
			if (Path.GetFullPath(filename) != Path.GetFullPath(this.filename)) File.Copy(this.filename, filename, true);
			this.filename = filename;
			return Save();
		}

		public bool Save() {
			// Assumption: We are only editing the header of the file
			// So we do not touch the video data contained in the rest of the file
			// If the header size changes then this assumption must also change
			using (FileStream fs = new FileStream(filename, FileMode.OpenOrCreate))
			using (EndianBinaryWriter writer = new EndianBinaryWriter(fs)) {
				header.Serialize(new SerializeWriter(writer), false);
			}
			this.isDirty = false;
			return true;
		}

		public string FileName {
			get { return filename; }
		}

		/// <summary>
		/// Gives "Untitled" when no file is loaded, else the file name without folder or extension.
		/// </summary>
		public string FileTitle {
			get {
				if (string.IsNullOrEmpty(filename))
					return "Untitled";
				return Path.GetFileNameWithoutExtension(filename);
			}
		}

		public string ServiceName {
			get {
				return header.ServiceName;
			}
			set {
				// Marks the file dirty only when the value differs from what the header returns. A
				// name over 24 characters is stored cut, so setting it again still counts as a
				// change.
				if (value != header.ServiceName) {
					isDirty = true;
					header.ServiceName = value;
				}
			}
		}

		public string Name {
			get { return header.Name; }
			set {
				// The same compare-then-set pattern is used for each editable field below, so
				// setting an unchanged value leaves IsDirty as it was.
				if (value != header.Name) {
					isDirty = true;
					header.Name = value;
				}
			}
		}

		public string Description {
			get { return header.Description; }
			set {
				if (value != header.Description) {
					isDirty = true;
					header.Description = value;
				}
			}
		}

		public string ExtendedDescription {
			get { return header.ExtendedDescription; }
			set {
				if (value != header.ExtendedDescription) {
					isDirty = true;
					header.ExtendedDescription = value;
				}
			}
		}

		public DateTime StartTime {
			get { return header.StartTime; }
			set {
				if (value != header.StartTime) {
					isDirty = true;
					header.StartTime = value;
				}
			}
		}

		public DateTime EndTime {
			get { return header.EndTime; }
			set {
				if (value != header.EndTime) {
					isDirty = true;
					header.EndTime = value;
				}
			}
		}

		public bool IsDirty {
			get { return isDirty; }
		}
	}
}
