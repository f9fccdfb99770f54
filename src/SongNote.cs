namespace MetTune
{
	public class SongNote : SongElement
	{
		public SongNote(SongElement owner, byte length, byte pitchIndex)
			: base(owner)
		{
			Length = length;
			PitchIndex = pitchIndex;
		}

		/// <summary>Gets or sets the length in frames.</summary>
		public byte Length { get; set; }

		public byte PitchIndex { get; set; }

		public override int GetLength()
		{
			return Length;
		}

		/// <summary>One byte for the note, and one before it when its length must be set.</summary>
		protected override int GetByteCount(ref int currentNoteLength)
		{
			if (Length == currentNoteLength) return 1;
			currentNoteLength = Length;
			return 2;
		}
	}
}
