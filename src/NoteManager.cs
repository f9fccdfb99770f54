/*
 * Flattens a song track into a linear list of notes, pairs each with a control obtained from
 * ITrackUI, and lays those controls out by running position. A loop expands into its body notes
 * followed by copies for the extra passes, so the list follows the order in which the notes play.
 * Positions are cumulative note lengths, cached per item, so a change can be laid out again from
 * that note onward without touching earlier ones.
 */
namespace MetTune {
    using System.Collections.Generic;

    internal class NoteManager {
        ITrackUI _trackUI;
        List<NoteItem> _notes = new List<NoteItem>();

        public NoteManager(ITrackUI noteUI) {
            _trackUI = noteUI;
        }

        public void LoadTrack(SongTrack track) {

            for (int i = 0; i < track.Items.Count; i++) {
                SongElement element = track.Items[i];

                if (element is SongNote) {
                    NoteItem item = new NoteItem();
                    item.note = element;
                    item.control = _trackUI.CreateNoteControl((SongNote)element);
                    _notes.Add(item);
                }

                else if (element is SongLoop) {
                    SongLoop loop = element as SongLoop;

                    // Marks the range of the loop body just added, which the repeat passes below
                    // copy.
                    int startIndex = _notes.Count;

                    for (int j = 0; j < loop.Notes.Count; j++) {
                        SongNote note = loop.Notes[j];
                        NoteItem item = new NoteItem();
                        item.note = note;
                        item.control = _trackUI.CreateLoopNoteControl(loop, note);
                        _notes.Add(item);
                    }

                    int endIndex = _notes.Count;

                    // Starts at 1 because the body is the first pass: two notes with LoopCount 3
                    // give two loop items and four repeated items, while LoopCount 0 or 1 adds
                    // none.
                    for (int j = 1; j < loop.LoopCount; j++) {
                        for (int r = startIndex; r < endIndex; r++) {
                            SongNote originalNote = _notes[r].note as SongNote;
                            NoteItem item = new NoteItem();
                            item.note = new RepeatedNote(originalNote);
                            item.control = _trackUI.CreateRepeatedNoteControl(loop, (RepeatedNote)item.note);
                            _notes.Add(item);
                        }
                    }


                }
            }

            PerformFullLayout();
        }

        internal void PerformFullLayout() {
            PerformPartialLayout(0);
        }

        internal void PerformPartialLayout(int firstItemIndex) {
            if (_notes.Count == 0) return;
            
            // Starts from the cached position of the first item laid out, which must already be
            // correct; for index 0 it stays at the default of 0.
            int currentPosition = _notes[firstItemIndex].cachedPosition;

            for (int i = firstItemIndex; i < _notes.Count; i++) {
                NoteItem item = _notes[i];
                item.cachedPosition = currentPosition;

                int len = item.note.GetLength();

                item.control.PerformLayout(currentPosition, len);
                // NoteItem is a struct, so the updated copy must be stored back or the cached
                // position is lost.
                _notes[i] = item;

                // Lengths of 4, 2 and 8 starting from position 0 give positions 0, 4 and 6.
                currentPosition += len;
            }
        }

        /// <summary>
        /// Matches by reference and lays out from the first match; an element not in the list
        /// changes nothing.
        /// </summary>
        internal void PerformPartialLayout(SongElement note) {
            for (int i = 0; i < _notes.Count; i++) {
                if (_notes[i].note == note) {
                    this.PerformPartialLayout(i);
                    return;
                }
            }
        }

        internal struct NoteItem {
            public SongElement note;
            public INoteControl control;
            public int cachedPosition;
        }
    }
}
