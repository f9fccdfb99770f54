namespace MetTune {
	public sealed class SongLoop : SongElement {
		public SongLoop(SongElement owner)
			: base(owner) {

			Notes = new System.Collections.Generic.List<SongNote>();
		}

		/// <summary>
		/// Gets the notes. Should not be null.
		/// </summary>
		public System.Collections.Generic.IList<SongNote> Notes { get; private set; }

		/// <summary>
		/// Gets or sets the amount of times the notes are played.
		/// </summary>
		public byte LoopCount { get; set; }

		public override int GetLength() {
			int length = 0;
			for (int i = 0; i < Notes.Count; i++)
				length += Notes[i].Length;
			// Multiplies by LoopCount, so a count of 0 gives a length of 0.
			return length * LoopCount;
		}
		public override string ToString() {
			string r = LoopCount.ToString() + " { ";
			for (int i = 0; i < Notes.Count; i++) {
				if (i == 0) r += Notes[i].ToString();
				else r += " " + Notes[i].ToString();

			}
			r += "}";
			return r;
		}
		/// <summary>
		/// Each note costs one byte, plus one more whenever its length differs from the running
		/// length. With lengths 4,4,8 that is 2 + 3 + 2 = 7.
		/// </summary>
		protected override int GetByteCount(ref int currentNoteLength) {
			// An empty loop still writes its end marker, and the running length is left unchanged.
			if (Notes.Count == 0) return 2; // END LOOP
			// Reset so the first note inside the loop always writes its length.
			currentNoteLength = -1;

			int byteCount = 2; // LOOP + END LOOP
			for (int i = 0; i < Notes.Count; i++) {
				SongNote note = Notes[i];
				if (note.Length != currentNoteLength) {
					currentNoteLength = note.Length;
					byteCount++;
				}
				byteCount++;
			}
			return byteCount;
		}
	}
}
