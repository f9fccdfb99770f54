namespace MetTune
{
	/// <summary>
	/// Where a bank keeps its music tables, and which song of that bank is meant.
	/// </summary>
	public class SongContext
	{
		public int Bank { get; set; }
		public int SongIndex { get; set; }
		public int VolumeTableAddress { get; set; }
		public int SongTableAddress { get; set; }
		public int NoteTableAddress { get; set; }
		public int NoteLengthTableAddress { get; set; }

		public SongContext Clone()
		{
			return (SongContext)MemberwiseClone();
		}
	}
}
