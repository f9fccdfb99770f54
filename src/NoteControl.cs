/*
 * Draws one note of a track as a colored, focusable box with its name, placed and sized on the
 * grid by its owning TrackUI through INoteControl.PerformLayout. It wraps a SongElement: either a
 * SongNote it can edit, or a RepeatedNote whose pitch comes from its owner. Pitch and length edits
 * are written into the SongNote and then reported to the TrackUI. Changing the element or its type
 * recomputes the name, fill brush and border pen. Taking focus, by click or keyboard, reports this
 * control to the TrackUI as the selected note.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Romulus;
using System.ComponentModel;

namespace MetTune
{
    internal class NoteControl : Control, INoteControl
    {
        /// <summary>
        /// Pixels taken off each side of the cell box so neighboring notes show a gap.
        /// </summary>
        private const int NoteSpacing = 2;
        private SongElement _note;
        private NoteTypes _noteType;
        private string _noteName;
        /// <summary>
        /// Centers the name both ways inside the note box.
        /// </summary>
        private StringFormat _noteTextFormat = new StringFormat();

        /// <summary>
        /// Current fill and border, replaced by UpdateColor; the pen is disposed and recreated
        /// there on every change.
        /// </summary>
        Brush BackBrush = NoteBrushes[0];
        Pen borderPen = new Pen(Color.Black);

        public NoteControl()
        {
            SetStyle(ControlStyles.Selectable, true);
            // Bold copy of the inherited font, used for the note name.
            Font = new Font(Font, FontStyle.Bold);
            _noteTextFormat.Alignment = StringAlignment.Center;
            _noteTextFormat.LineAlignment = StringAlignment.Center;
        }

        [Browsable(false)]
        public TrackUI TrackUI { get; set; }

        [Browsable(false)]
        public SongElement Note
        {
            get { return _note; }
            // Setting the element also refreshes the name, and through it the colors.
            set
            {
                _note = value;
                UpdateNoteName();
            }
        }

        public NoteTypes NoteType
        {
            get { return _noteType; }
            set { _noteType = value; UpdateColor(); }
        }
        [Browsable(false)]
        public string NoteName
        {
            get { return _noteName; }
            private set { _noteName = value; UpdateColor(); }
        }

        public byte NoteIndex
        {
            // A repeated note reports its owner's pitch; any other element reports 0.
            get
            {
                if (Note is SongNote)
                    return ((SongNote)Note).PitchIndex;
                else if (Note is RepeatedNote)
                    return ((RepeatedNote)Note).Owner.PitchIndex;
                else
                    return 0;
            }
            set
            {
                // Only a SongNote can be changed; after the write the TrackUI is notified with the
                // element.
                if (!(Note is SongNote))
                    throw new InvalidOperationException("Can not set note index on a repeated note.");
                ((SongNote)Note).PitchIndex = value;
                TrackUI.Notify_NotePitchChanged(Note);
            }
        }

        public void UpdateNoteName()
        {
            // Named pitches are twice the name index (the reader stores name i as pitch i*2), so
            // halving maps back; an odd pitch shows the name of the even pitch below it.
            NoteName = Program.NoteNames[NoteIndex / 2];
        }

        public byte NoteLength
        {
            // Length comes from the element's GetLength, truncated to a byte.
            get { return (byte)_note.GetLength(); }
            set
            {
                if (!(Note is SongNote))
                    throw new InvalidOperationException("Can not set note length on a repeated note.");
                ((SongNote)_note).Length = value;
                TrackUI.Notify_NoteLengthChanged(Note);
            }
        }

        public SongLoop SongLoop { get; set; }


        

        /// <summary>
        /// Repaints to show the focus frame, then reports this control to its TrackUI as selected.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
            TrackUI.NoteSelected(this);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Repaints to remove the focus frame.
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Clicking focuses the note, which leads to OnGotFocus and selection.
            Focus();
        }

        /// <summary>
        /// Fill brushes for normal notes. UpdateColor bounds its index by this table's length, so
        /// the loop and repeat tables must keep the same length.
        /// </summary>
        private static Brush[] NoteBrushes =
        {
            new SolidBrush(Color.FromArgb(0xff, 0xff, 0x00)),
            new SolidBrush(Color.FromArgb(0xe0, 0xe0, 0x00)),
            new SolidBrush(Color.FromArgb(0xc0, 0xc0, 0x00)),
            new SolidBrush(Color.FromArgb(0xa0, 0xa0, 0x00)),
            new SolidBrush(Color.FromArgb(0x80, 0x80, 0x00)),
            new SolidBrush(Color.FromArgb(0x60, 0x60, 0x00)),
            new SolidBrush(Color.FromArgb(0x40, 0x40, 0x00)),
        };
        
        private static Brush[] LoopBrushes =
        {
            new SolidBrush(Color.FromArgb(0xff, 0xf0, 0xf0)),
            new SolidBrush(Color.FromArgb(0xe6, 0xc8, 0xc8)),
            new SolidBrush(Color.FromArgb(0xd2, 0xb4, 0xb4)),
            new SolidBrush(Color.FromArgb(0xbe, 0xa5, 0xa5)),
            new SolidBrush(Color.FromArgb(0xaa, 0x82, 0x82)),
            new SolidBrush(Color.FromArgb(0x96, 0x6e, 0x6e)),
            new SolidBrush(Color.FromArgb(0x82, 0x5a, 0x5a)),
        };
        private static Brush[] RepeatBrushes =
        {
            new SolidBrush(Color.FromArgb(0xe0, 0xe0, 0xe0)),
            new SolidBrush(Color.FromArgb(0xc8, 0xc8, 0xc8)),
            new SolidBrush(Color.FromArgb(0xb4, 0xb4, 0xb4)),
            new SolidBrush(Color.FromArgb(0xa0, 0xa0, 0xa0)),
            new SolidBrush(Color.FromArgb(0x8c, 0x8c, 0x8c)),
            new SolidBrush(Color.FromArgb(0x78, 0x78, 0x78)),
            new SolidBrush(Color.FromArgb(0x64, 0x64, 0x64)),
        };

        void UpdateColor()
        {
            Brush[] brushes;
            switch (_noteType)
            {
                case NoteTypes.Normal:
                    brushes = NoteBrushes;
                    break;
                case NoteTypes.Loop:
                    brushes = LoopBrushes;
                    break;
                default:
                    brushes = RepeatBrushes;
                    break;
            }
            // With no digit in the name, the last brush is used.
            int iBrush = NoteBrushes.Length - 1;
            bool foundDigit = false;
            if (_noteName != null)
            {
                for (int i = 0; i < _noteName.Length && !foundDigit; i++)
                {
                    if (char.IsDigit(_noteName[i]))
                    {
                        int iColor = _noteName[i] - '0';
                        // Index is 7 minus the first digit found, clamped to 0..6. Example: digit
                        // 4 gives brush 3 with a border from brush 4; digit 9 gives -2, clamped to
                        // 0; digit 0 gives 7, clamped to 6.
                        iBrush = 7 - iColor;
                        if (iBrush < 0)
                            iBrush = 0;
                        if (iBrush > NoteBrushes.Length - 1)
                            iBrush = NoteBrushes.Length - 1;
                        foundDigit = true;
                    }
                }
            }
            BackBrush = brushes[iBrush];
            borderPen.Dispose();
            // The border uses the next brush in the same table, or black for the last brush, which
            // has no next one.
            if(iBrush >= NoteBrushes.Length - 1)
                borderPen = new Pen(Color.Black);
            else
                borderPen = new Pen(brushes[iBrush + 1]);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Fills only the invalid region, then draws the centered name, a one-pixel border and,
            // when focused, a two-line inner frame inset by two pixels.
            e.Graphics.FillRectangle(BackBrush, e.ClipRectangle);
            if (NoteName != null)
            {
                e.Graphics.DrawString(_noteName, Font, Brushes.Black, new RectangleF(0, 0, Width, Height), _noteTextFormat);
            }
            e.Graphics.DrawRectangle(borderPen, new Rectangle(0, 0, Width - 1, Height - 1));
            if (Focused)
            {
                Rectangle r = new Rectangle(2, 2, Width - 5, Height - 5);
                e.Graphics.DrawRectangle(Pens.LightGray, r);
                r.Inflate(-1, -1);
                e.Graphics.DrawRectangle(Pens.DarkGray, r);
            }
        }
        
        /// <summary>
        /// Position and length are in time units, converted to pixels as units times cell width
        /// divided by CellResolution. Example with 32-pixel cells and resolution 15: position 30
        /// lands 64 pixels right of GridOrigin, length 15 is 32 pixels wide, and after 2 pixels
        /// come off each side the box is 28 by 28.
        /// </summary>
        void INoteControl.PerformLayout(int position, int length)
        {
            Point location = new Point(
                TrackUI.GridOrigin.X + position * TrackUI.CellSize.Width / TrackUI.CellResolution,
                TrackUI.TrackIndex * TrackUI.CellSize.Height);
            Size size = new Size(
                length * TrackUI.CellSize.Width / TrackUI.CellResolution,
                TrackUI.CellSize.Height);
            Rectangle r = new Rectangle(location, size);
            r.Inflate(-NoteSpacing, -NoteSpacing);
            // Child bounds are in the parent's client coordinates, so the scroll offset is added;
            // the parent must be a ScrollableControl.
            Point autoScroll = ((ScrollableControl)Parent).AutoScrollPosition;
            r.Offset(autoScroll.X, autoScroll.Y);
            Bounds = r;
            // A hidden control is shown; a visible one is just repainted.
            if (Visible)
                Invalidate();
            else
                Show();
        }

        void INoteControl.UpdateNotePitch()
        {
            // A SongNote writes its own pitch back through NoteIndex, which notifies the TrackUI;
            // a repeated note notifies it directly.
            if (Note is SongNote)
                NoteIndex = ((SongNote)Note).PitchIndex;
            else if (Note is RepeatedNote)
                TrackUI.Notify_NotePitchChanged(Note);
        }

        internal NoteControl GetOriginalNote()
        {
            // A repeated note resolves to the control of its owning SongNote, looked up through
            // the TrackUI; any other note returns itself.
            if (!(_note is RepeatedNote))
                return this;

            SongNote owner = (SongNote)_note.Owner;
            return TrackUI.GetControlForNote(owner);
        }
        public enum NoteTypes { Normal, Loop, Repeat };

    }
}
