/*
 * Builds a text dump of one ROM bank's music data from a chosen song context and selection. The
 * constructor fixes the ROM, the context, the selection and the MMC1 bank given by context.Bank.
 * GetBankDump then writes, into a new DumpFileWriter, a Context section, each selected song's
 * properties and tracks, and then the optional note, note-length and volume tables. Song dumping
 * changes the shared context's SongIndex, so the caller's context keeps the last dumped song
 * index. The tracks of a song are cut to the length of its shortest readable track before
 * TrackWriter renders them.
 */
using System;
using rt = Romulus.Nes;
using rtm = Romulus.Nes.Mappers;
using Romulus.Nes.Mappers;
using System.Collections.Generic;

namespace MetTune
{
	class BankDumper
	{
		/// <summary>
		/// Replaced on every GetBankDump call, and every Dump method writes to it, so those methods
		/// work only after GetBankDump has created it.
		/// </summary>
		DumpFileWriter _output;

		rtm.Mmc1 _bank;
		int _bankIndex;
		SongContext _context;

		DumpSelection _selection;
		MetroidRom _rom;

		public BankDumper(MetroidRom rom, SongContext context, DumpSelection songs)
		{
			_rom = rom;
			_bankIndex = context.Bank;
			// The mapper for the bank reads bytes at CPU addresses and converts CPU pointers to
			// ROM offsets for the ROM lookups below.
			_bank = rom.Mappers[_bankIndex];
			_context = context;
			_selection = songs;
		}

		/// <summary>
		/// Dumps are run one at a time because they share _output and _context.SongIndex.
		/// </summary>
		object bankDumpLock = new object();
		public string GetBankDump()
		{
			lock (bankDumpLock)
			{
				_output = new DumpFileWriter();

				DumpContext();
				AddSectionSpace();

				for (int i = 0; i < _selection.Songs.Count; i++)
				{
					DumpSong(_selection.Songs[i]);
				}

				if (_selection.NoteTable)
					DumpNoteTable();

				if (_selection.NoteLengthTable)
					DumpNoteLengthTable();

				if (_selection.VolumeTable)
					DumpVolumeTable();
			}

			return _output.ToString();
		}
		#region Volume Tables
		/// <summary>
		/// Writes five volume tables. Their pointers sit as two-byte entries at VolumeTableAddress,
		/// so table i is found at VolumeTableAddress + i*2 (for example, table 3 is at +6).
		/// </summary>
		void DumpVolumeTable()
		{
			for (int i = 0; i < 5; i++)
			{
				rt.pCpu offptr = (rt.pCpu)_context.VolumeTableAddress;
				rt.pCpu ptr = _bank.GetPointer(offptr + i * 2);

				// MaxSize comes from the ROM's own length calculation at the table's ROM offset,
				// not from the bytes printed below.
				int maxLength = _rom.GetVolumeTableLength(_bank.ToOffset(ptr));

				_output.WriteSection("VolumeTable");
				_output.BeginTagGroup();
				_output.WriteTag("Table", i.ToString());
				_output.WriteTag("Address", Hex4(ptr.Address));
				_output.WriteTag("MaxSize", Hex(maxLength));
				_output.EndTagGroup();

				// The explanatory header is written only once, above the first table.
				if (i == 0)
				{
					_output.WriteLine(
						string.Format("// ${0} ({1}) bytes. Remove or update MaxSize tag to embiggen data (be ever so careful).",
						Hex(maxLength), maxLength.ToString()));

					_output.WriteLine("// 00-0F: Volume level, F0: End note, FF: Sustain note until next note");
				}
				_output.WriteLine();

				int counter = 0;
				int b;
				// The do-while prints the terminating byte (any value $F0 or above) too, eight
				// bytes per row.
				do
				{
					b = _bank[ptr];
					ptr++;
					if (counter == 8) { _output.WriteLine(); counter = 0; }
					_output.Write(Hex2(b));
					_output.Write(" ");
					counter++;
				}
				while (b < 0xF0);

				// After the last table an extra pair of blank lines closes the whole section.
				// Other tables only end their row before the usual spacing.
				if (i == 4) AddSectionSpace();
				else _output.WriteLine();

				AddSectionSpace();
			}
		}
		#endregion
		#region Note Length Table
		/// <summary>
		/// Each of the 12 songs is read through a cloned context, so the shared SongIndex is left
		/// alone. The dump covers 16 bytes past the highest relative offset. For example, offsets
		/// 0, $10 and $20 give $30 bytes.
		/// </summary>
		void DumpNoteLengthTable()
		{
			_output.WriteSection("NoteLengthTable");
			_output.WriteLine("// Note durations are specified in number of frames. 60 = 1 second.");
			_output.WriteLine("// Warning: the length of the last table can not be calculated and is assumed");
			_output.WriteLine("//          to be 16 bytes. Editing non-note data WILL break the game.");

			int[] lengths = new int[12];
			int maxLength = 16;
			for (int i = 0; i < 12; i++)
			{
				SongContext c = _context.Clone();
				c.SongIndex = i;
				SongProperties props = new SongProperties(_rom, c);

				lengths[i] = props.NoteLengthRelativeOffset;
				maxLength = Math.Max(maxLength, props.NoteLengthRelativeOffset + 16);
			}

			rt.pCpu offptr = (rt.pCpu)_context.NoteLengthTableAddress;
			List<int> songIndex = new List<int>();
			int tableId = 1;
			for (int i = 0; i < maxLength; i++)
			{
				songIndex.Clear();
				for (int j = 0; j < 12; j++)
				{
					if (lengths[j] == i)
						songIndex.Add(j);
				}

				// A "Table" heading goes before byte i when some song's relative offset equals i.
				// Songs with the same offset share one heading, and tables are numbered in offset
				// order.
				if (songIndex.Count > 0)
				{
					string songList = "// Table " + tableId.ToString() + ", used by these songs:";
					for (int j = 0; j < songIndex.Count; j++)
						songList += " " + songIndex[j].ToString("X");

					_output.WriteLine();
					// Puts a second blank line between tables, but not before the first one.
					if (tableId != 1) _output.WriteLine();
					_output.WriteLine(songList);
					tableId++;
				}

				_output.Write(" ");
				_output.Write(Hex2(_bank[offptr + i]));
			}

			_output.WriteLine();
			AddSectionSpace();
		}
		#endregion

		#region Note Tables
		void DumpNoteTable()
		{
			bool autoBounds = false;
			int noteTableAddr = _context.NoteTableAddress;
			int noteLenAddr = _context.NoteLengthTableAddress;

			// The note table is taken to end where the note-length table begins. A distance
			// outside 2..$100 falls back to $100 bytes.
			int noteTableSize = noteLenAddr - noteTableAddr;

			if (noteTableSize < 2 || noteTableSize > 0x100)
			{
				noteTableSize = 0x100;
				autoBounds = true;
			}

			_output.WriteSection("NoteTable");
			if (autoBounds)
				_output.WriteLine("// Could not calculate note table size. Assuming $80 notes.");

			_output.WriteLine("// Frequency of each note is ($1B503 / value).");
			_output.WriteLine();

			// Each note is two bytes, so $100 bytes give $80 notes. An odd size drops its last
			// byte.
			int noteCount = noteTableSize >> 1;
			rt.pCpu offptr = (rt.pCpu)noteTableAddr;

			int newlineCount = 0;
			while (noteCount > 0)
			{
				if (newlineCount == 8)
				{
					_output.WriteLine();
					newlineCount = 0;
				}

				// The first byte is the high byte. For example, bytes 01 AB give $01AB.
				int shortNote = _bank[offptr] << 8 | _bank[offptr + 1];

				_output.Write(Hex4(shortNote));
				_output.Write(" ");

				newlineCount++;
				offptr += 2;
				noteCount--;
			}
			AddSectionSpace();
		}
		#endregion
		#region Dump Song
		void DumpSong(SongDumpSelection song)
		{
			// SongIndex stays set on the shared context after this call, and SongProperties reads
			// it.
			_context.SongIndex = song.Index;
			SongProperties props = new SongProperties(_rom, _context);

			// The Properties flag controls only the Song section. Tracks are still dumped
			// according to their own flags.
			if (song.Properties)
			{
				_output.WriteSection("Song");
				_output.BeginTagGroup();
				_output.WriteTag("Song", Hex(song.Index));

				_output.WriteTag("NoteLengthTable", Hex2(props.NoteLengthRelativeOffset));
				_output.WriteTag("TriangleLength", Hex2(props.TriangleLengthCounter));

				_output.WriteTag("Sq1VolumeTable", Hex(props.Square1VolumeControl));
				_output.WriteTag("Sq2VolumeTable", Hex(props.Square2VolumeControl));
				_output.WriteTag("Repeat", props.RepeatMusic ? "True" : "False");

				_output.EndTagGroup();

				AddSectionSpace();
			}

			DumpTracks(song, props);
		}
		void DumpTracks(SongDumpSelection song, SongProperties props)
		{
			// The song's note lengths start at the table address plus its relative offset. This
			// ROM offset is shared by every track load.
			rt.pHRom noteOffset = _bank.ToOffset((rt.pCpu)_context.NoteLengthTableAddress + props.NoteLengthRelativeOffset);

			List<trackItem> tracks = new List<trackItem>();
			if (song.Square1)
				tracks.Add(LoadTrack("Square1", props.Sq1Track, noteOffset));

			if (song.Square2)
				tracks.Add(LoadTrack("Square2", props.Sq2Track, noteOffset));

			if (song.Triangle)
				tracks.Add(LoadTrack("Triangle", props.TriangleTrack, noteOffset));

			if (song.Noise)
				tracks.Add(LoadTrack("Noise", props.NoiseTrack, noteOffset));

			TrimTracks(tracks);

			for (int i = 0; i < tracks.Count; i++)
			{
				DumpTrack(tracks[i], props);
			}
		}
		/// <summary>
		/// This is a struct, so TrimTracks edits a copy and must store it back into the list.
		/// </summary>
		struct trackItem
		{
			public SongTrack Track;
			public SongTrack.SongError Error;
			public string Name;
			public rt.pCpu Address;
		}
		trackItem LoadTrack(string name, rt.pCpu address, rt.pHRom noteOffset)
		{
			SongTrack.SongError error = SongTrack.SongError.NoError;

			SongTrack track;
			// A zero address marks a voice the song lacks. The null track with NoError makes
			// DumpTrack print "not present".
			if (address.Address == 0)
				return new trackItem { Address = rt.pCpu.NullPointer, Name = name, Error = SongTrack.SongError.NoError, Track = null };

			var offsetTrack = _bank.ToOffset(address);
			// An unmappable address gives a null track with a nonzero address, which DumpTrack
			// reports through ShowTrackError.
			if (offsetTrack.IsInvalid || noteOffset.IsInvalid)
			{
				track = null;
			}
			else
			{
				track = SongTrack.LoadTrack((byte[])_rom, (int)offsetTrack, (byte[])_rom, (int)noteOffset, out error);
			}

			return new trackItem { Address = address, Track = track, Name = name, Error = error };
		}
		void DumpTrack(trackItem trackItem, SongProperties props)
		{
			if (trackItem.Track == null)
			{
				// An address of zero is a voice the song does not have, which is no failure.
				if (trackItem.Address.Address == 0)
				{
					_output.WriteLine("// " + trackItem.Name + " track is not present in song " + props.Context.SongIndex.ToString("X"));
					AddSectionSpace();
				}
				else
					ShowTrackError(trackItem.Name, props.Context.SongIndex);
				return;
			}

			int maxSize = trackItem.Track.GetByteCount();

			_output.WriteSection("Track");
			_output.BeginTagGroup();
			_output.WriteTag("Song", Hex(props.Context.SongIndex));
			_output.WriteTag("Track", trackItem.Name);
			_output.WriteTag("Address", Hex4(trackItem.Address.Address));
			_output.EndTagGroup();
			// MaxSize is written after the tag group closes, as a tag of its own.
			_output.WriteTag("MaxSize", maxSize.ToString("X"));
			_output.WriteLine("// Remove or update MaxSize tag to embiggen data (be ever so careful).");

			_output.WriteLine();
			if (trackItem.Error.IsError)
			{
				_output.Write("// Warning: ERROR OCCURRED while reading track (at byte " + Hex(trackItem.Error.Offset) + "): "
					+ trackItem.Error.Code.ToString().Replace('_', ' '));
				_output.WriteLine();
			}
			if (trackItem.Address.Address == 0 || trackItem.Track == null)
			{
				_output.Write("// Track not present");
				_output.WriteLine();
			}
			else
			{
				// Integer division truncates, so a length of 200 prints 3.
				_output.Write("// Track length: ~ " + (trackItem.Track.GetLength() / 64) + " seconds");
				_output.WriteLine();
				_output.Write("// Track size: " + maxSize + " ($" + Hex(maxSize) + ") bytes");
				_output.WriteLine();
				_output.WriteLine();
				// The noise voice is matched by name, ignoring case, and rendered as percussion.
				var isPercussion = trackItem.Name.Equals("Noise", StringComparison.InvariantCultureIgnoreCase);
				string dump = TrackWriter.WriteTrack(trackItem.Track, props, isPercussion);
				_output.Write(dump);
			}

			AddSectionSpace();
		}
		void ShowTrackError(string name, int songIndex)
		{
			_output.WriteLine("// ");
			_output.WriteLine("// ERROR: Failed to dump " + name + " track from song " + songIndex.ToString("X"));
			_output.WriteLine("// ");
			AddSectionSpace();
		}
		/// <summary>
		/// Trims all tracks to be as long as the shortest one
		/// </summary>
		void TrimTracks(List<trackItem> tracks)
		{
			// Find shortest track
			SongTrack shortest = null;
			// Only tracks that are present and error-free can be the shortest, and on a tie the
			// first one wins. If none qualifies, nothing is trimmed.
			int shortestLength = 0;

			for (int i = 0; i < tracks.Count; i++)
			{
				trackItem trackItem = tracks[i];
				SongTrack track = trackItem.Track;

				if (track != null && !trackItem.Error.IsError)
				{
					int trackLength = track.GetLength();
					if (shortest == null || trackLength < shortestLength)
					{
						shortest = track;
						shortestLength = trackLength;
					}
				}
			}

			if (shortest == null)
				return;

			for (int i = 0; i < tracks.Count; i++)
			{
				trackItem trackItem = tracks[i];
				SongTrack track = trackItem.Track;
				if (track != null)
				{
					if (track != shortest)
					{
						// Tracks with errors are trimmed as well. Their error is cleared when its
						// position lies at or past the new length.
						TrimTrack(track, shortestLength);
						if (trackItem.Error.IsError && trackItem.Error.Position >= track.GetLength())
							trackItem.Error = SongTrack.SongError.NoError;
					}
					tracks[i] = trackItem;
				}
			}

		}
		/// <summary>
		/// Crops at the first item whose starting point reaches the limit, so the item that crosses
		/// the limit is kept. For example, items 10,10,10 with length 15 keep two items, 20 in all.
		/// A track that never reaches the limit before its last item is left whole.
		/// </summary>
		void TrimTrack(SongTrack track, int length)
		{
			int curLength = 0;

			for (int i = 0; i < track.Items.Count; i++)
			{
				if (curLength >= length)
				{
					track.CropTrack(i);
					// A cropped track no longer ends with its own terminator, so it is marked as
					// not terminated.
					track.Terminated = false;
					return;
				}

				curLength += track.Items[i].GetLength();
			}
		}
		#endregion

		#region Utility
		void DumpContext()
		{
			_output.WriteSection("Context");
			_output.BeginTagGroup();
			_output.WriteTag("Bank", Hex(_bankIndex));
			_output.WriteTag("SongTable", Hex4(_context.SongTableAddress));
			_output.WriteTag("VolumeTable", Hex4(_context.VolumeTableAddress));
			_output.WriteTag("NoteTable", Hex4(_context.NoteTableAddress));
			_output.WriteTag("NoteLengthTable", Hex4(_context.NoteLengthTableAddress));
			_output.EndTagGroup();
		}

		/// <summary>
		/// Writes straight to the writer's Text builder, giving two blank lines between sections.
		/// </summary>
		void AddSectionSpace()
		{
			_output.Text.AppendLine();
			_output.Text.AppendLine();
		}
		/// <summary>
		/// Hex has no padding, Hex2 pads to two digits and Hex4 pads to four.
		/// </summary>
		static string Hex(int value) { return value.ToString("X"); }
		static string Hex2(int value) { return value.ToString("X2"); }
		static string Hex4(int value) { return value.ToString("X4"); }
		#endregion
	}
}
