using System.Collections.Generic;

namespace MetTune
{
	/// <summary>
	/// The notes and loops of one channel of a song.
	/// </summary>
	public class SongTrack : SongElement
	{
		const byte EndTrack = 0x00;
		const byte SetLength = 0xB0;
		const byte BeginLoop = 0xC0;
		const byte EndLoop = 0xFF;
		const int MaxLoopCount = 0x3E;

		public SongTrack()
			: base(null)
		{
			Items = new List<SongElement>();
		}

		public List<SongElement> Items { get; private set; }

		/// <summary>Gets or sets whether the track ends with its end byte.</summary>
		public bool Terminated { get; set; }

		public override int GetLength()
		{
			int length = 0;
			for (int i = 0; i < Items.Count; i++)
				length += Items[i].GetLength();
			return length;
		}

		/// <summary>Gets the number of bytes WriteTrack writes.</summary>
		public int GetByteCount()
		{
			int currentNoteLength = -1;
			return GetByteCount(ref currentNoteLength) + (Terminated ? 1 : 0);
		}

		protected override int GetByteCount(ref int currentNoteLength)
		{
			int byteCount = 0;
			for (int i = 0; i < Items.Count; i++)
				byteCount += GetByteCount(Items[i], ref currentNoteLength);
			return byteCount;
		}

		/// <summary>Removes the items from the given index on.</summary>
		public void CropTrack(int index)
		{
			Items.RemoveRange(index, Items.Count - index);
		}

		/// <summary>
		/// Reads a track. Reading stops at the end byte or at the first fault, and what was read up
		/// to there is returned.
		/// </summary>
		/// <param name="lengthData">Holds the song's note length table.</param>
		public static SongTrack LoadTrack(byte[] data, int offset, byte[] lengthData, int lengthTableOffset, out SongError error)
		{
			SongTrack track = new SongTrack();
			SongLoop loop = null;
			int noteLength = -1;
			int i = offset;
			SongError.ErrorCode fault = SongError.ErrorCode.None;

			while (true)
			{
				if (i >= data.Length)
				{
					fault = SongError.ErrorCode.Data_runs_past_end_of_image;
					break;
				}
				byte b = data[i];
				if (b == EndTrack)
				{
					track.Terminated = true;
					break;
				}
				if (b == EndLoop)
				{
					if (loop == null)
					{
						fault = SongError.ErrorCode.Loop_end_outside_a_loop;
						break;
					}
					loop = null;
				}
				else if (b >= BeginLoop)
				{
					if (loop != null)
					{
						fault = SongError.ErrorCode.Loop_inside_a_loop;
						break;
					}
					loop = new SongLoop(track);
					loop.LoopCount = (byte)(b & 0x3F);
					track.Items.Add(loop);
				}
				else if (b >= SetLength)
				{
					noteLength = lengthData[lengthTableOffset + (b & 0x0F)];
				}
				else if (noteLength < 0)
				{
					fault = SongError.ErrorCode.Note_before_any_length;
					break;
				}
				else if (loop == null)
				{
					track.Items.Add(new SongNote(track, (byte)noteLength, b));
				}
				else
				{
					loop.Notes.Add(new SongNote(loop, (byte)noteLength, b));
				}
				i++;
			}
			error = fault == SongError.ErrorCode.None ? SongError.NoError : new SongError(fault, i - offset, track.GetLength());
			return track;
		}

		/// <summary>
		/// Writes the track, GetByteCount() bytes, setting each note length through the first
		/// index of the song's note length table that holds it.
		/// </summary>
		/// <exception cref="SongTrackInsertException">A note length is not in the table, or a
		/// loop count can not be encoded.</exception>
		public void WriteTrack(byte[] data, int offset, byte[] lengthData, int lengthTableOffset)
		{
			int noteLength = -1;
			for (int i = 0; i < Items.Count; i++)
			{
				SongElement item = Items[i];
				if (item is SongLoop)
				{
					SongLoop loop = (SongLoop)item;
					if (loop.LoopCount > MaxLoopCount)
						throw new SongTrackInsertException("Loop count " + loop.LoopCount.ToString() + " is over the highest count, " + MaxLoopCount.ToString() + ".");
					data[offset++] = (byte)(BeginLoop | loop.LoopCount);
					if (loop.Notes.Count > 0) noteLength = -1;
					for (int j = 0; j < loop.Notes.Count; j++)
						WriteNote(loop.Notes[j], data, ref offset, ref noteLength, lengthData, lengthTableOffset);
					data[offset++] = EndLoop;
				}
				else if (item is SongNote)
				{
					WriteNote((SongNote)item, data, ref offset, ref noteLength, lengthData, lengthTableOffset);
				}
			}
			if (Terminated)
				data[offset] = EndTrack;
		}

		static void WriteNote(SongNote note, byte[] data, ref int offset, ref int noteLength, byte[] lengthData, int lengthTableOffset)
		{
			if (note.Length != noteLength)
			{
				int index = 0;
				while (index < 0x10 && lengthData[lengthTableOffset + index] != note.Length) index++;
				if (index == 0x10)
					throw new SongTrackInsertException("No entry of the note length table holds the length " + note.Length.ToString("X2") + ".", SongTrackInsertException.ErrorCode.InvalidNoteLength);
				data[offset++] = (byte)(SetLength | index);
				noteLength = note.Length;
			}
			data[offset++] = note.PitchIndex;
		}

		/// <summary>
		/// Tells where reading a track stopped at a fault.
		/// </summary>
		public struct SongError
		{
			public static readonly SongError NoError = new SongError();

			public SongError(ErrorCode code, int offset, int position)
				: this()
			{
				Code = code;
				Offset = offset;
				Position = position;
			}

			public bool IsError { get { return Code != ErrorCode.None; } }

			/// <summary>Gets the byte of the track where reading stopped.</summary>
			public int Offset { get; private set; }

			/// <summary>Gets the number of frames into the track where reading stopped.</summary>
			public int Position { get; private set; }

			public ErrorCode Code { get; private set; }

			public enum ErrorCode
			{
				None,
				Note_before_any_length,
				Loop_inside_a_loop,
				Loop_end_outside_a_loop,
				Data_runs_past_end_of_image
			}
		}
	}
}
