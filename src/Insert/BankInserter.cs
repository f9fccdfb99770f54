/*
 * Writes music data from a parsed insert file into one bank of a Metroid ROM. Insert sorts the
 * file's sections by type, checks how many of each there are, then runs fixed steps: the context,
 * the note table, the note length table, the volume tables, song settings and finally track data.
 * The context step must run first, because it picks the bank mapper and the table addresses that
 * every later step reads or writes through. Song properties are loaded on demand and cached per
 * song index, so song and track sections for the same song edit one shared object. Errors are
 * raised as InserterException or one of its subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Romulus;
using Romulus.Nes;

namespace MetTune.Insert
{
	internal class BankInserter
	{
		/// <summary>
		/// Upper bound on song indices: TryGetSongProperties accepts only 0 through 15, and both
		/// song arrays below have this length.
		/// </summary>
		private const int maxSongCount = 16;

		private MetroidRom _rom;
		private Mapper _bank;
		private int _bankNum;
		private PointerTable _volumeTableList;
		private SongContext _context;
		private FileParserResult _file;
		/// <summary>
		/// Cache of loaded song properties, indexed by song number; _songPropsLoaded marks which
		/// indices have already been tried.
		/// </summary>
		private SongProperties[] _songProps = new SongProperties[maxSongCount];
		private BitArray _songPropsLoaded = new BitArray(maxSongCount);

		/// <summary>
		/// Each list holds the sections of one type, filled in file order by CatalogSection before
		/// any processing starts.
		/// </summary>
		private List<FileSection> _sections_Context = new List<FileSection>();
		private List<FileSection> _sections_Song = new List<FileSection>();
		private List<FileSection> _sections_Track = new List<FileSection>();
		private List<FileSection> _sections_NoteTable = new List<FileSection>();
		private List<FileSection> _sections_NoteLengthTable = new List<FileSection>();
		private List<FileSection> _sections_VolumeTable = new List<FileSection>();

		public BankInserter(MetroidRom rom)
		{
			_rom = rom;
		}

		public void Insert(FileParserResult file)
		{
			// _file is set only below, so a second call on the same instance, even after a failed
			// first one, is refused.
			if (this._file != null) throw new InvalidOperationException("Can not call BankInserter more than once.");
			if (file == null) throw new ArgumentNullException("file");
			if (file.Errors.Count != 0) throw new InvalidOperationException("Can not insert file that contains errors.");

			this._file = file;

			for (int i = 0; i < file.Sections.Count; i++)
			{
				CatalogSection(file.Sections[i]);
			}


			// Exactly one Context section is required, since ProcessContext reads element 0 and
			// everything else depends on it; note and note length tables are optional but may
			// appear at most once.
			if (_sections_Context.Count != 1) throw new InsertFileException((_sections_Context.Count).ToString() + " \"Context\" sections found in file. File should contain one and only one.");
			if (_sections_NoteTable.Count > 1) throw new InsertFileException("File contains more than one \"Note Table\" section.");
			if (_sections_NoteLengthTable.Count > 1) throw new InsertFileException("File contains more than one \"Note Length Table\" section.");

			// ProcessContext sets _bank and _context, which the pointer table lookup on the next
			// line and all later steps need.
			ProcessContext();


			// The volume pointer table is read from the bank at the context's address;
			// ProcessVolumeTables reads and relocates entries through it.
			_volumeTableList = this._bank.GetPointerTable((pCpu)_context.VolumeTableAddress);
			ProcessNoteTable();
			ProcessNoteLengthTable();
			ProcessVolumeTables();
			// Songs run before tracks, so tracks see any note length offset set by a Song section
			// on the same cached SongProperties.
			ProcessSongs();
			ProcessTracks();

		}

		#region Track Stuff

		enum TrackType
		{
			Invalid,
			Square1,
			Square2,
			Triangle,
			Noise
		}

		/// <summary>
		/// Parallel to TrackTypes: the name at index i maps to the type at the same index.
		/// </summary>
		static readonly string[] TrackNames = new string[] { "Square1", "Square2", "Triangle", "Noise" };
		static readonly TrackType[] TrackTypes = new TrackType[] { TrackType.Square1, TrackType.Square2, TrackType.Triangle, TrackType.Noise };

		/// <summary>
		/// Case-insensitive lookup, so "noise" yields Noise; an unknown name yields Invalid instead
		/// of throwing.
		/// </summary>
		private static TrackType GetTrackType(string name)
		{
			for (int i = 0; i < TrackNames.Length; i++)
			{
				if (TrackNames[i].Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return TrackTypes[i];
				}
			}
			return TrackType.Invalid;
		}


		private void ProcessTracks()
		{
			// IDs are compared after each insert, so when two sections share an ID, the second one
			// has already been written to the ROM when the exception is raised.
			List<string> idsUsed = new List<string>();

			for (int i = 0; i < _sections_Track.Count; i++)
			{
				string idtag;
				FileSection track = _sections_Track[i];
				InsertTrack(track, out idtag);
				if (idsUsed.Contains(idtag))
				{
					throw new InserterException("Encountered two tracks with the same ID (" + idtag + ").");
				}
				idsUsed.Add(idtag);
			}
		}

		/// <summary>
		/// Reads the song and track tags, resolves the target address, parses the track text, and
		/// writes its bytes into the ROM at that address plus note length data at the song's note
		/// length address.
		/// </summary>
		private void InsertTrack(FileSection trackSection, out string trackID)
		{
			int trackIndex = ReadHexTag_2(trackSection, "Song");
			string trackName = ReadStringTag(trackSection, "Track");
			ushort? trackAddr = TryReadHexTag_4(trackSection, "Address");
			ushort? maxSize = TryReadHexTag_4(trackSection, "MaxSize");

			SongProperties song = TryGetSongProperties(trackIndex);
			if (song == null)
			{
				throw new InserterException("The specified song [Song: " + trackIndex.ToString("X") + "] could not be found.");
			}

			TrackType trackType = GetTrackType(trackName);
			if (trackType == TrackType.Invalid)
			{
				throw new InserterException("The specified track name [Track: " + trackName + "] is invalid.");
			}

			// For example, song 0x0A with track name "square1" gives "[Song: A][Track: Square1]";
			// ProcessTracks uses this string to detect duplicates.
			trackID = string.Format("[Song: {0}][Track: {1}]", trackIndex.ToString("X"), trackType.ToString());

			SongTrack track;
			int offset, noteLengthOffset;

			// With an Address tag, the song's pointer for this track is changed to the new
			// address; without one, the track is written over the address the song already points
			// to.
			if (trackAddr.HasValue)
			{
				// Track is being relocated.
				SetTrackAddress(song, (pCpu)trackAddr.Value, trackType);
			}
			else
			{
				// Track stays where it is.
				trackAddr = GetTrackAddress(song, trackType);
			}

			// Parsing and the MaxSize check happen before any bytes are written, so a failed parse
			// leaves the ROM unchanged for this track.
			track = ParseTrackSectionContents(combineLines(trackSection.Content), trackID, maxSize);
			// Both CPU addresses are turned into file offsets through the context's bank mapper,
			// because WriteTrack works on the raw ROM bytes.
			offset = (int)_bank.ToOffset((pCpu)trackAddr.Value);
			noteLengthOffset = (int)_bank.ToOffset(song.NoteLengthAddress);
			try
			{
				track.WriteTrack((byte[])_rom, offset, (byte[])_rom, noteLengthOffset);
			}
			catch (SongTrackInsertException error)
			{
				throw new InserterException("Failed while inserting track " + trackID + " with error: " + error.Message, error);
			}
		}

		/// <summary>
		/// Turns a reader error name into a message with spaces for underscores, plus the failing
		/// line number and track ID; MaxSize is checked against the encoded byte count, not the
		/// line count.
		/// </summary>
		private static SongTrack ParseTrackSectionContents(string trackText, string trackIDTags, int? maxLength)
		{
			int errorLineNum;
			TrackReader.ReadTrackError error;
			SongTrack track = TrackReader.ReadTrack(trackText, out error, out errorLineNum);
			if (error != TrackReader.ReadTrackError.None)
			{
				string errorMessage = error.ToString().Replace('_', ' ');
				string message = string.Format("Error ({0}) in line {1} of track section {2}.", errorMessage, errorLineNum.ToString(), trackIDTags);
				throw new InserterException(message);
			}
			if (maxLength.HasValue)
			{
				int byteCount = track.GetByteCount();
				if (byteCount > maxLength.Value)
				{
					throw new InserterException("Track listing exceeded maximum size: " + trackIDTags + ".");
				}
			}
			return track;
		}

		/// <summary>
		/// Joins the lines with Environment.NewLine after each one, including the last; the
		/// capacity is computed up front from line lengths plus one newline per line. Null input
		/// gives an empty string.
		/// </summary>
		private string combineLines(IList<string> lines)
		{
			if (lines == null) return string.Empty;

			int cumLength = 0;
			int newLineLen = Environment.NewLine.Length;
			int i;
			for (i = 0; i < lines.Count; i++)
			{
				cumLength += lines[i].Length + newLineLen;
			}

			StringBuilder sb = new StringBuilder(cumLength + 2);
			for (i = 0; i < lines.Count; i++)
			{
				sb.AppendLine(lines[i]);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Only the four real track types map to a song pointer; Invalid reaches the default and
		/// throws.
		/// </summary>
		private ushort GetTrackAddress(SongProperties song, TrackType trackType)
		{
			switch (trackType)
			{
				case TrackType.Square1: return song.Sq1Track.Address;
				case TrackType.Square2: return song.Sq2Track.Address;
				case TrackType.Triangle: return song.TriangleTrack.Address;
				case TrackType.Noise: return song.NoiseTrack.Address;
				default: throw new ArgumentException("Invalid track type for GetTrackAddress.");
			}
		}
		private void SetTrackAddress(SongProperties song, pCpu address, TrackType trackType)
		{
			switch (trackType)
			{
				case TrackType.Square1: song.Sq1Track = address; break;
				case TrackType.Square2: song.Sq2Track = address; break;
				case TrackType.Triangle: song.TriangleTrack = address; break;
				case TrackType.Noise: song.NoiseTrack = address; break;
				default: throw new ArgumentException("Invalid track type for SetTrackAddress.");
			}
		}
		#endregion

		#region Song Stuff
		/// <summary>
		/// Each Song section changes only the properties whose tags are present; absent tags leave
		/// the values loaded from the ROM.
		/// </summary>
		private void ProcessSongs()
		{
			for (int i = 0; i < _sections_Song.Count; i++)
			{
				FileSection songSection = _sections_Song[i];

				int index = ReadHexTag_2(songSection, "Song");
				byte? noteLengthTableIndex = TryReadHexTag_2(songSection, "NoteLengthTable");
				byte? triangleLengthIndex = TryReadHexTag_2(songSection, "TriangleLength");
				byte? sq1VolumeTableIndex = TryReadHexTag_2(songSection, "Sq1VolumeTable");
				byte? sq2VolumeTableIndex = TryReadHexTag_2(songSection, "Sq2VolumeTable");
				string repeat;

				// A missing Repeat tag counts as "not given"; a duplicated Repeat tag is not
				// NotFound, so it leaves repeat as set by the reader and goes on to the value
				// check.
				if (ReadStringTag(songSection, "Repeat", out repeat) == ReadTagError.NotFound) repeat = null;

				SongProperties song = TryGetSongProperties(index);
				if (song == null)
				{
					throw new InserterException("The specified song [Song: " + index.ToString("X") + "] could not be found.");
				}

				if (noteLengthTableIndex.HasValue)
				{
					song.NoteLengthRelativeOffset = (byte)noteLengthTableIndex;
				}
				if (triangleLengthIndex.HasValue)
				{
					song.TriangleLengthCounter = (byte)triangleLengthIndex;
				}
				if (sq1VolumeTableIndex.HasValue)
				{
					song.Square1VolumeControl = sq1VolumeTableIndex.Value;
				}
				if (sq2VolumeTableIndex.HasValue)
				{
					song.Square2VolumeControl = sq2VolumeTableIndex.Value;
				}
				if (repeat != null)
				{
					// "true" in any case gives 0xFF and "false" gives 0; any other text is
					// rejected as an invalid value.
					if (repeat.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
					{
						song.RepeatMusicByte = 0xFF;
					}
					else if (repeat.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
					{
						song.RepeatMusicByte = 0;
					}
					else
					{
						throw new InvalidTagException("Song", "Repeat", InvalidTagException.TagError.Invalid_value);
					}
				}
			}
		}

		/// <summary>
		/// Out-of-range indices return null. The loaded flag is set before construction, so if the
		/// SongProperties constructor throws, the slot stays null and later calls for that index
		/// return null instead of retrying.
		/// </summary>
		private SongProperties TryGetSongProperties(int i)
		{
			if (i < 0 || i >= _songProps.Length) return null; // No such song.
			if (_songPropsLoaded[i]) return _songProps[i]; // Song already loaded.

			// Don't try again later
			_songPropsLoaded[i] = true;

			// Each song gets its own clone of the shared context with its index set, so
			// song-specific changes do not leak into _context.
			SongContext songContext = this._context.Clone();
			songContext.SongIndex = i;

			_songProps[i] = new SongProperties(_rom, songContext);
			return _songProps[i];
		}

		/// <summary>
		/// Each Volume Table section writes its hex bytes at either its own Address, which also
		/// updates the pointer table entry, or at the address the pointer table already holds for
		/// that table number.
		/// </summary>
		private void ProcessVolumeTables()
		{
			if (_sections_VolumeTable.Count == 0) return;

			List<int> tableIdsUsed = new List<int>();

			for (int index = 0; index < _sections_VolumeTable.Count; index++)
			{
				FileSection section = _sections_VolumeTable[index];
				int tableNum = ReadHexTag_2(section, "Table");
				ushort? address = TryReadHexTag_4(section, "Address");
				ushort? maxSize = TryReadHexTag_4(section, "MaxSize");

				// A table number may appear only once across all Volume Table sections.
				if (tableIdsUsed.Contains(tableNum))
				{
					throw new InsertFileException("Multiple <VolumeTable> sections with same value for [Table] tag.");
				}
				tableIdsUsed.Add(tableNum);

				if (address == null)
				{
					address = (ushort)_volumeTableList[tableNum];
				}
				else
				{
					_volumeTableList[tableNum] = (pCpu)address.Value;
				}

				List<byte> data = TryParseHexData_BigEndian(section.Content);
				if (data == null)
				{
					throw new InsertFileException("Invalid hex data in <VolumeTable> section.");
				}

				// MaxSize limits the parsed byte count; for example, MaxSize 10 (hex, so 16)
				// allows up to 16 bytes.
				if (maxSize != null)
				{
					if (data.Count > maxSize)
					{
						throw new InsertFileException("Volume data was larger that maximum size in volume table " + tableNum.ToString() + ".");
					}
				}


				// Bytes are stored through the bank mapper at consecutive CPU addresses starting
				// at the table address.
				pCpu volumeTableLoc = (pCpu)address.Value;
				for (int i = 0; i < data.Count; i++)
				{
					this._bank[volumeTableLoc + i] = data[i];
				}
			}
		}

		/// <summary>
		/// Writes the optional note length table bytes at the context's note length table address,
		/// using the same hex format as the other tables.
		/// </summary>
		private void ProcessNoteLengthTable()
		{
			if (_sections_NoteLengthTable.Count == 0) return;

			FileSection section = _sections_NoteLengthTable[0];
			List<byte> data;

			data = TryParseHexData_BigEndian(section.Content);
			if (data == null)
			{
				throw new InsertFileException("Invalid hex data in <NoteLengthTable> section.");
			}

			pCpu noteLengthTableLoc = (pCpu)_context.NoteLengthTableAddress;
			for (int i = 0; i < data.Count; i++)
			{
				this._bank[noteLengthTableLoc + i] = data[i];
			}

		}

		/// <summary>
		/// Writes the optional note table bytes at the context's note table address; nothing is
		/// written if the section is absent.
		/// </summary>
		private void ProcessNoteTable()
		{
			if (_sections_NoteTable.Count == 0) return;

			FileSection noteTable = _sections_NoteTable[0];
			List<byte> noteTableData;

			noteTableData = TryParseHexData_BigEndian(noteTable.Content);
			if (noteTableData == null)
			{
				throw new InsertFileException("Invalid hex data in <NoteTable> section.");
			}

			pCpu noteTableLoc = (pCpu)_context.NoteTableAddress;
			for (int i = 0; i < noteTableData.Count; i++)
			{
				this._bank[noteTableLoc + i] = noteTableData[i];
			}
		}
		#endregion

		#region Context stuff

		/// <summary>
		/// Builds the context from the TitleBank preset, then overrides the bank and any table
		/// addresses given as tags. The Context section may hold only tags, blank lines and //
		/// comments.
		/// </summary>
		private void ProcessContext()
		{
			FileSection context = this._sections_Context[0];
			this._context = ContextPresets.TitleBank.Clone();

			// Bank is required and read as up to four hex digits, then used as an index into the
			// ROM's mappers.
			int bankNum = ReadHexTag_4(context, "Bank");
			ushort? songTable = TryReadHexTag_4(context, "SongTable");
			ushort? volumeTable = TryReadHexTag_4(context, "VolumeTable");
			ushort? noteTable = TryReadHexTag_4(context, "NoteTable");
			ushort? noteLengthTable = TryReadHexTag_4(context, "NoteLengthTable");

			_bankNum = bankNum;
			_bank = _rom.Mappers[_bankNum];

			_context.Bank = _bankNum;
			if (songTable.HasValue)
			{
				_context.SongTableAddress = songTable.Value;
			}
			if (volumeTable.HasValue)
			{
				_context.VolumeTableAddress = volumeTable.Value;
			}
			if (noteTable.HasValue)
			{
				_context.NoteTableAddress = noteTable.Value;
			}
			if (noteLengthTable.HasValue)
			{
				_context.NoteLengthTableAddress = noteLengthTable.Value;
			}

			ConfirmContentEmpty(context);
		}

		/// <summary>
		/// Skips leading whitespace and accepts a line only if it is empty or starts with //; null
		/// lines count as empty.
		/// </summary>
		private void ConfirmContentEmpty(FileSection section)
		{
			IList<string> lines = section.Content;
			for (int i = 0; i < lines.Count; i++)
			{
				StringSection line = lines[i] ?? string.Empty;
				line = line.TrimLeft();

				if (line.Length != 0)
				{
					bool isComment = line.Length >= 2 && line[0] == '/' && line[1] == '/';
					if (!isComment)
					{
						throw new InsertFileException("Unexpected content in <" + section.SectionType.SectionName + "> section.");
					}
				}
			}
		}
		#endregion

		#region Hex data
		/// <summary>
		/// Reads hex digit pairs with the first digit as the high nibble, ignoring whitespace and
		/// anything after //. Pairs may be split by spaces or line breaks: "A 5" and "A" followed
		/// by "5" on the next line both give 0xA5. A lone '/', any non-hex character or an odd
		/// digit count makes the result null.
		/// </summary>
		private List<byte> TryParseHexData_BigEndian(IList<string> text)
		{
			int hexLeftSide = -1;
			List<byte> data = new List<byte>();

			for (int l = 0; l < text.Count; l++)
			{
				string line = text[l];
				for (int c = 0; c < line.Length; c++)
				{
					char k = line[c];
					if (k == '/')
					{
						// A '/' must be followed directly by a second '/'; one at the end of a
						// line or before another character fails the whole parse.
						c++;
						if (c == line.Length) { return null; }
						if (line[c] == '/')
						{
							// Comment; just skip the line.
							break;
						}
						else
						{
							return null;
						}
					}
					if (char.IsWhiteSpace(k))
					{
						continue;
					}
					int digit = getHexDigitValue(k);
					if (digit < 0)
					{
						return null;
					}
					// For "3C", '3' stores 0x30 here and 'C' then adds 0x0C, giving byte 0x3C.
					if (hexLeftSide == -1)
					{
						hexLeftSide = digit << 4;
					}
					else
					{
						data.Add((byte)(hexLeftSide | digit));
						hexLeftSide = -1;
					}
				}
			}
			// A lone digit left over at the end is not a whole byte.
			if (hexLeftSide != -1) return null;

			return data;
		}

		/// <summary>
		/// Returns 0 to 15 for a hex digit in either case, for example 'c' gives 10 + 2 = 12, and
		/// -1 for any other character.
		/// </summary>
		private int getHexDigitValue(char c)
		{
			if (c >= '0' & c <= '9') return c - '0';
			if (c >= 'a' & c <= 'f') return 10 + c - 'a';
			if (c >= 'A' & c <= 'F') return 10 + c - 'A';
			return -1;
		}
		#endregion

		#region Tag stuff
		enum ReadTagError
		{
			None,
			InvalidValue,
			NotFound,
			MultipleTags
		}

		/// <summary>
		/// Matches the tag name case-insensitively and parses its value as hex, so "1F" gives 31. A
		/// second match returns MultipleTags, but an invalid first value returns InvalidValue
		/// before a duplicate is seen.
		/// </summary>
		private ReadTagError ReadHexTag(FileSection section, string tagName, out int result)
		{
			bool tagFound = false;
			result = 0;

			for (int i = 0; i < section.Tags.Count; i++)
			{
				SectionTag tag = section.Tags[i];
				if (tag.Name.Equals(tagName, StringComparison.InvariantCultureIgnoreCase))
				{
					if (tagFound)
					{
						return ReadTagError.MultipleTags;
					}
					else
					{
						tagFound = true;
					}

					if (!Int32.TryParse(tag.Value, NumberStyles.HexNumber, null, out result))
					{
						return ReadTagError.InvalidValue;
					}
				}
			}
			if (!tagFound)
			{
				return ReadTagError.NotFound;
			}
			return ReadTagError.None;
		}

		/// <summary>
		/// Same search as ReadHexTag, but it keeps the raw value; on MultipleTags the result holds
		/// the first match's value.
		/// </summary>
		private ReadTagError ReadStringTag(FileSection section, string tagName, out string result)
		{
			bool tagFound = false;
			result = null;

			for (int i = 0; i < section.Tags.Count; i++)
			{
				SectionTag tag = section.Tags[i];
				if (tag.Name.Equals(tagName, StringComparison.InvariantCultureIgnoreCase))
				{
					if (tagFound)
					{
						return ReadTagError.MultipleTags;
					}
					else
					{
						tagFound = true;
					}

					result = tag.Value;
				}
			}
			if (!tagFound)
			{
				return ReadTagError.NotFound;
			}
			return ReadTagError.None;
		}

		/// <summary>
		/// Turns every lookup result except None into an InvalidTagException naming the section and
		/// tag.
		/// </summary>
		private string ReadStringTag(FileSection section, string tagname)
		{
			string result;
			ReadTagError error = ReadStringTag(section, tagname, out result);
			switch (error)
			{
				case ReadTagError.None:
					return result;
				case ReadTagError.MultipleTags:
					throw new InvalidTagException(section.SectionType.SectionName, tagname, InvalidTagException.TagError.Too_many_tags);
				case ReadTagError.NotFound:
					throw new InvalidTagException(section.SectionType.SectionName, tagname, InvalidTagException.TagError.Tag_missing);
				default:
					throw new InvalidTagException(section.SectionType.SectionName, tagname, InvalidTagException.TagError.None);
			}
		}

		/// <summary>
		/// Central hex tag check: wrong format, duplicates and values outside min to max throw. A
		/// missing tag throws only when required, otherwise it gives null. Hex parsing can yield
		/// negatives (for example "FFFFFFFF" gives -1), which the min check rejects.
		/// </summary>
		private int? ReadHexTag_Throw(FileSection section, string tagName, bool required, int min, int max)
		{
			int result;
			ReadTagError error = ReadHexTag(section, tagName, out result);
			switch (error)
			{
				case ReadTagError.InvalidValue:
					throw new InvalidTagException(section.SectionType.SectionName, tagName, InvalidTagException.TagError.Invalid_value);
				case ReadTagError.NotFound:
					if (required) throw new InvalidTagException(section.SectionType.SectionName, tagName, InvalidTagException.TagError.Tag_missing);
					else return null;
				case ReadTagError.MultipleTags:
					throw new InvalidTagException(section.SectionType.SectionName, tagName, InvalidTagException.TagError.Too_many_tags);
				default:
					throw new Exception("Something totally bad happened.");
				case ReadTagError.None:
					if (result < min || result > max)
					{
						throw new InvalidTagException(section.SectionType.SectionName, tagName, InvalidTagException.TagError.Invalid_value);
					}
					else return result;
			}
		}
		#region Hex Tag ReadMethods
		/// <summary>
		/// Required four-digit value in 0 to 0xFFFF; a null result cannot reach the check below
		/// because a required missing tag already throws.
		/// </summary>
		private ushort ReadHexTag_4(FileSection section, string tagName)
		{
			int? result = ReadHexTag_Throw(section, tagName, true, 0, 0xFFFF);
			if (result == null)
			{
				throw new Exception("Crazy shit going on.");
			}
			return (ushort)result.Value;
		}

		/// <summary>
		/// Required two-digit value in 0 to 0xFF, used for song and table numbers.
		/// </summary>
		private byte ReadHexTag_2(FileSection section, string tagName)
		{
			int? result = ReadHexTag_Throw(section, tagName, true, 0, 0xFF);
			if (result == null)
			{
				throw new Exception("Crazy shit going on.");
			}
			return (byte)result.Value;
		}

		/// <summary>
		/// Optional forms return null when the tag is absent but still throw on bad or duplicated
		/// values.
		/// </summary>
		private ushort? TryReadHexTag_4(FileSection section, string tagName)
		{
			int? input = ReadHexTag_Throw(section, tagName, false, 0, 0xFFFF);
			if (input.HasValue)
			{
				return (ushort)input.Value;
			}
			else
			{
				return null;
			}
		}

		private byte? TryReadHexTag_2(FileSection section, string tagName)
		{
			int? input = ReadHexTag_Throw(section, tagName, false, 0, 0xFF);
			if (input.HasValue)
			{
				return (byte)input.Value;
			}
			else
			{
				return null;
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Sorts one section into its type's list by comparing it with the known section type
		/// instances; any other type stops the insert.
		/// </summary>
		private void CatalogSection(FileSection section)
		{
			if (section.SectionType == SectionType.ContextSection)
			{
				this._sections_Context.Add(section);
			}
			else if (section.SectionType == SectionType.SongSection)
			{
				this._sections_Song.Add(section);
			}
			else if (section.SectionType == SectionType.TrackSection)
			{
				this._sections_Track.Add(section);
			}
			else if (section.SectionType == SectionType.NoteTableSection)
			{
				this._sections_NoteTable.Add(section);
			}
			else if (section.SectionType == SectionType.NoteLengthTableSection)
			{
				this._sections_NoteLengthTable.Add(section);
			}
			else if (section.SectionType == SectionType.VolumeTableSection)
			{
				this._sections_VolumeTable.Add(section);
			}
			else
			{
				throw new UnknownSectionTypeException(section.SectionType.SectionName);
			}
		}
	}

	/// <summary>
	/// Base of the insert exceptions; the file and tag errors below derive from it, so a single
	/// catch can handle all insert failures.
	/// </summary>
	internal class InserterException : Exception
	{
		public InserterException()
			: base("An error occurred during insertion.")
		{ }
		public InserterException(string message) : base(message) { }
		public InserterException(string message, Exception inner) : base(message, inner) { }
		protected InserterException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{ }
	}

	/// <summary>
	/// Used for problems in the insert file's layout or data, as opposed to failures while writing
	/// a track.
	/// </summary>
	internal class InsertFileException : InserterException
	{
		public InsertFileException()
			: base("An unknown file section was encountered.")
		{ }

		public InsertFileException(string message) : base(message) { }

		public InsertFileException(string message, Exception inner) : base(message, inner) { }

		protected InsertFileException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{ }
	}

	internal class InvalidTagException : InsertFileException
	{
		public enum TagError
		{
			None,
			Tag_missing,
			Invalid_value,
			Too_many_tags
		}

		public InvalidTagException()
			: base("An invalid tag value was found.")
		{ }

		/// <summary>
		/// The error name is shown with spaces, for example Tag_missing becomes "Tag missing".
		/// </summary>
		public InvalidTagException(string section, string tag, TagError error)
			: base("Error with tag [" + tag + "] in section <" + section + ">: " + error.ToString().Replace('_', ' '))
		{ }

		public InvalidTagException(string message, Exception inner) : base(message, inner) { }

		protected InvalidTagException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{ }
	}
	/// <summary>
	/// Raised by CatalogSection when a section's type matches none of the six handled types.
	/// </summary>
	internal class UnknownSectionTypeException : InsertFileException
	{
		public UnknownSectionTypeException()
			: base("An unknown file section was encountered.")
		{ }

		public UnknownSectionTypeException(string sectionType) : base("An unknown file section (" + sectionType + ") was encountered.") { }

		public UnknownSectionTypeException(string message, Exception inner) : base(message, inner) { }

		protected UnknownSectionTypeException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{ }
	}
}
