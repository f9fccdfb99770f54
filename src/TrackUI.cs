/*
 * Acts as the ITrackUI for one track on a MusicGrid. Its NoteManager calls back into it to create
 * a hidden NoteControl for each normal, loop or repeated note, which this class adds to the grid
 * and keeps in a list. Changing the grid origin, cell size, resolution or track index lays out
 * every note again, while note-length and pitch notifications update only the affected controls.
 * It also records the selected note and raises SelectedNoteChnaged each time NoteSelected is
 * called.
 */
namespace MetTune {
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    class TrackUI : ITrackUI {
        Point _gridOrigin;
        Size _cellSize;
        int _cellResolution;
        MusicGrid _musicGrid;
        int _trackIndex;
        NoteControl _selectedNote;
        List<NoteControl> _notes = new List<NoteControl>();

        public TrackUI(MusicGrid grid) {

            _musicGrid = grid;
            // Passing this lets the NoteManager create controls through the explicit ITrackUI
            // methods below.
            this.NoteManager = new NoteManager(this);
        }

        public event EventHandler SelectedNoteChnaged;

        public NoteManager NoteManager { get; private set; }

        public Point GridOrigin {
            get { return _gridOrigin; }
            set {
                _gridOrigin = value;
                // Each of these four setters lays out all notes again, even when the value is
                // unchanged.
                PerformFullLayout();
            }
        }

        public Size CellSize {
            get { return _cellSize; }
            set {
                _cellSize = value;
                PerformFullLayout();
            }
        }

        public int CellResolution {
            get { return _cellResolution; }
            set {
                _cellResolution = value;
                PerformFullLayout();
            }
        }

        public int TrackIndex {
            get { return _trackIndex; }
            set {
                _trackIndex = value;
                PerformFullLayout();
            }
        }

        private void PerformFullLayout() {
            this.NoteManager.PerformFullLayout();
        }
        
        public NoteControl SelectedNote { get { return _selectedNote; } }

        private NoteControl CreateNewNoteControl(NoteControl.NoteTypes type, SongElement note) {
            NoteControl ctl = new NoteControl();
            // Created hidden, then added to the grid's Controls right away; _notes is the list
            // that the lookups below search.
            ctl.Visible = false;
            ctl.NoteType = type;
            ctl.Note = note;
            ctl.TrackUI = this;

            _musicGrid.Controls.Add(ctl);
            _notes.Add(ctl);
            return ctl;
        }

        internal void NoteSelected(NoteControl noteControl) {
            _selectedNote = noteControl;
            SelectedNoteChnaged.Raise(this);
        }

        INoteControl ITrackUI.CreateNoteControl(SongNote note) {
            return CreateNewNoteControl(NoteControl.NoteTypes.Normal, note);
        }

        INoteControl ITrackUI.CreateLoopNoteControl(SongLoop loop, SongNote note) {
            NoteControl ctl = CreateNewNoteControl(NoteControl.NoteTypes.Loop, note);
            ctl.SongLoop = loop;
            return ctl;
        }

        INoteControl ITrackUI.CreateRepeatedNoteControl(SongLoop loop, RepeatedNote note) {
            NoteControl ctl = CreateNewNoteControl(NoteControl.NoteTypes.Repeat, note);
            ctl.SongLoop = loop;
            return ctl;
        }

        void ITrackUI.DeleteNoteControl(INoteControl control) {
        }
        void ITrackUI.BeginLayout() { }


        void ITrackUI.EndLayout() {
        }
        
        internal void Notify_NoteLengthChanged(SongElement note) {
            // When a note's length changes, only that note and the ones after it shift, so layout
            // restarts at the note's first list entry.
            this.NoteManager.PerformPartialLayout(note);
        }
        
        internal NoteControl GetControlForNote(SongNote note) {
            for (int i = 0; i < _notes.Count; i++) {
                if (_notes[i].Note == note) return _notes[i];
            }

            // The search compares by reference over every control, so a note that has no control
            // throws.
            throw new ArgumentException("The specified not does not have an associated control.");
        }

        internal void Notify_NotePitchChanged(SongElement note) {
            // A repeated note is replaced by its Owner, which must be a SongNote or the cast below
            // throws.
            if (note is RepeatedNote) note = note.Owner;

            SongNote n = (SongNote)note;
            for (int i = 0; i < _notes.Count; i++) {
                NoteControl ctl = _notes[i];
                // Refreshes the control for n and every control whose note has n as its Owner, so
                // all controls tied to n show the new name.
                if (ctl.Note == n || ctl.Note.Owner == n) {
                    ctl.UpdateNoteName();
                }
            }
        }
    }
}
