namespace MetTune
{
	/// <summary>
	/// A later pass of a looped note. It sounds as its owner does and takes no bytes of its own.
	/// </summary>
	public class RepeatedNote : SongElement
	{
		public RepeatedNote(SongNote owner)
			: base(owner)
		{
		}

		public new SongNote Owner { get { return (SongNote)base.Owner; } }

		public override int GetLength()
		{
			return Owner.Length;
		}

		protected override int GetByteCount(ref int currentNoteLength)
		{
			return 0;
		}
	}
}
