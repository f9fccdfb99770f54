/*
 * Checks SongTrack's byte loading and writing, and the TrackReader and TrackWriter text format,
 * against the test length table. In the bytes, B0, B1 and B2 select the table entries 4, 8 and 16.
 * C2 opens a loop of count 2, FF closes it and 00 ends the track.
 */
using Xunit;
using ErrorCode = MetTune.SongTrack.SongError.ErrorCode;

namespace MetTune.Tests
{
	public class SongTrackTests
	{
		[Fact]
		public void LoadedTrackWritesBackToTheSameBytes()
		{
			byte[] rom = TestRom.Create();
			int lengths = TestRom.Offset(1, 0xBEF7);
			SongTrack.SongError error;
			SongTrack track = SongTrack.LoadTrack(rom, TestRom.TrackOffset(0), rom, lengths, out error);

			Assert.False(error.IsError);
			Assert.True(track.Terminated);
			// Three notes of 8, then the loop's 4 and 4 played twice, then one note of 16, give 56
			// frames.
			Assert.Equal(3 * 8 + 2 * (4 + 4) + 16, track.GetLength());
			Assert.Equal(2, ((SongLoop)track.Items[3]).LoopCount);
			Assert.Equal(12, track.GetByteCount());
			byte[] written = new byte[12];
			track.WriteTrack(written, 0, rom, lengths);
			Assert.Equal(TestRom.Tracks[0], written);
		}

		/// <summary>
		/// In the nested case, the second C2 is at offset 4 after 4 frames before the loop and 4
		/// inside it, which the open loop's count 2 makes 12 frames read; the returned track still
		/// holds what was read.
		/// </summary>
		[Theory]
		[InlineData(new byte[] { 0x18, 0x00 }, ErrorCode.Note_before_any_length, 0, 0)]
		[InlineData(new byte[] { 0xB0, 0x18, 0xC2, 0x18, 0xC2 }, ErrorCode.Loop_inside_a_loop, 4, 12)]
		[InlineData(new byte[] { 0xB0, 0x18, 0xFF, 0x00 }, ErrorCode.Loop_end_outside_a_loop, 2, 4)]
		[InlineData(new byte[] { 0xB1, 0x18, 0x1A }, ErrorCode.Data_runs_past_end_of_image, 3, 16)]
		public void LoadStopsAtTheFirstFaultWithWhatItRead(byte[] data, ErrorCode code, int offset, int framesRead)
		{
			SongTrack.SongError error;
			SongTrack track = SongTrack.LoadTrack(data, 0, TestRom.Lengths, 0, out error);

			Assert.Equal(code, error.Code);
			Assert.Equal(offset, error.Offset);
			Assert.Equal(framesRead, error.Position);
			Assert.Equal(framesRead, track.GetLength());
		}

		[Fact]
		public void WriteRefusesLengthsNotInTheTableAndLoopCountsItCanNotEncode()
		{
			SongTrack track = new SongTrack();
			track.Items.Add(new SongNote(track, 7, 0x18));
			// 7 is no entry of the length table, so no length byte can select it.
			var error = Assert.Throws<SongTrackInsertException>(() => track.WriteTrack(new byte[4], 0, TestRom.Lengths, 0));
			Assert.Equal(SongTrackInsertException.ErrorCode.InvalidNoteLength, error.Error);

			track = new SongTrack();
			SongLoop loop = new SongLoop(track) { LoopCount = 0x3F };
			loop.Notes.Add(new SongNote(loop, 4, 0x18));
			track.Items.Add(loop);
			error = Assert.Throws<SongTrackInsertException>(() => track.WriteTrack(new byte[4], 0, TestRom.Lengths, 0));
			Assert.Contains("Loop count", error.Message);
		}

		[Fact]
		public void TrackTextWrittenByTrackWriterReadsBackToTheSameBytes()
		{
			TrackReader.ReadTrackError error;
			int line;
			// Lengths after a colon are hex, so :10 is 16 and becomes B2; pitch names step by 2
			// per semitone from C3 = 18, so E3 is 20 and F#3 is 24; $1B is written as the raw byte
			// and - as 02.
			SongTrack track = TrackReader.ReadTrack(":08 C3 c#3 $1B\n2 {\n:04 E3 -\n}\n:10 F#3\n00", out error, out line);
			Assert.Equal(TrackReader.ReadTrackError.None, error);

			// Writing the text and reading it again before encoding checks both directions.
			string text = TrackWriter.WriteTrack(track, null, false);
			SongTrack again = TrackReader.ReadTrack(text, out error, out line);
			Assert.Equal(TrackReader.ReadTrackError.None, error);
			byte[] bytes = new byte[again.GetByteCount()];
			again.WriteTrack(bytes, 0, TestRom.Lengths, 0);
			Assert.Equal(new byte[] { 0xB1, 0x18, 0x1A, 0x1B, 0xC2, 0xB0, 0x20, 0x02, 0xFF, 0xB2, 0x24, 0x00 }, bytes);
		}

		/// <summary>
		/// Lines count from 1; in the terminator case the comment line is passed over and the fault
		/// is placed on D3's line.
		/// </summary>
		[Theory]
		[InlineData("C3", "Note_length_not_specified", 1)]
		[InlineData(":08 C3\n2 {\n3 {", "Nested_loops_not_supported", 3)]
		[InlineData(":08 C3\n}", "Unmatched_brace", 2)]
		[InlineData(":08 C3 00\n// done\nD3", "Content_after_terminator", 3)]
		[InlineData(":08 H3", "Unrecognized_text", 1)]
		[InlineData(":08 $1G0", "Invalid_hex_literal", 1)]
		public void TrackReaderReportsTheFaultAndItsLine(string text, string expected, int expectedLine)
		{
			TrackReader.ReadTrackError error;
			int line;
			TrackReader.ReadTrack(text, out error, out line);
			Assert.Equal(expected, error.ToString());
			Assert.Equal(expectedLine, line);
		}
	}
}
