namespace MetTune
{
	/// <summary>
	/// A part of a track: a note, a repeat of a note, a loop, or the track itself.
	/// </summary>
	public abstract class SongElement
	{
		protected SongElement(SongElement owner)
		{
			Owner = owner;
		}

		public SongElement Owner { get; private set; }

		/// <summary>Gets the length in frames.</summary>
		public abstract int GetLength();

		/// <summary>
		/// Counts the bytes this element takes, given the note length in force before it (-1 when
		/// none is), and leaves the note length in force after it.
		/// </summary>
		protected abstract int GetByteCount(ref int currentNoteLength);

		/// <summary>Lets a container count the bytes of the elements it holds.</summary>
		protected static int GetByteCount(SongElement element, ref int currentNoteLength)
		{
			return element.GetByteCount(ref currentNoteLength);
		}
	}
}
