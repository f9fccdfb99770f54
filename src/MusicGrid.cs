/*
 * Hosts one TrackUI per channel (two squares, triangle, noise) on a scrolling panel that paints a
 * four-row background grid. Each TrackUI gets the same cell size, a resolution of 15 and its row
 * index. Selection flows upward: a row's selected-note event sets SelectedNote, which records the
 * note's track and raises SelectedNoteChanged. Songs are loaded per channel by the Load methods,
 * which keep the SongTrack and hand it to that row's note manager. Changing CellWidth pushes the
 * new size to the rows, and painting only redraws cells inside the invalid region.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Romulus;

namespace MetTune
{
    internal class MusicGrid : Panel
    {
        /// <summary>
        /// Row fill brushes; OnPaint uses the dark one for even rows and the light one for odd
        /// rows.
        /// </summary>
        private static Brush DarkBrush = Brushes.Gray;
        private static Brush MedBrush = Brushes.Silver;
        private static Brush LightBrush = Brushes.White;

        private static Pen DarkPen = new Pen(Color.FromArgb(0, 64, 128)); // used for beat lines
        private static Pen MedPen = Pens.Gray; // not currently used
        private static Pen LightPen = Pens.Silver;
        
        /// <summary>
        /// Row height in pixels; with MaxRow rows the grid content is 128 pixels tall, which
        /// AdjustClientHeight relies on.
        /// </summary>
        private const int CellHight = 32;
        /// <summary>
        /// Time units per cell, passed to every TrackUI; NoteControl converts positions to pixels
        /// as units times cell width divided by this.
        /// </summary>
        private const int CellResolution = 15;
        /// <summary>
        /// Cell width in pixels; OnPaint divides by it, so it must stay above zero.
        /// </summary>
        private int _cellWidth = 32;                    // in pixels
        private const int MeasureCount = 4;
        /// <summary>
        /// Number of track rows; OnPaint never draws below this row even if the clip region extends
        /// lower.
        /// </summary>
        private const int MaxRow = 4;

        private TrackUI uiSquare1;
        private TrackUI uiSquare2;
        private TrackUI uiTriangle;
        private TrackUI uiNoise;
        
        /// <summary>
        /// Row holding the current selection, kept in step by the event handler and the
        /// SelectedNote setter.
        /// </summary>
        private TrackUI _selectedTrack;
        public MusicGrid()
        {
            // Goes through the setter, which only acts when the width differs from the field's
            // starting 32, so this assignment changes nothing; the rows get their size just below.
            CellWidth = CellHight;
            // OnPaint fills the cells itself, so the background erase is skipped and drawing goes
            // through an off-screen buffer.
            this.SetStyle(ControlStyles.Opaque |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
            this.AutoScroll = true;

            // TrackIndex is the row number that NoteControl multiplies by the cell height to place
            // notes vertically.
            uiSquare1 = new TrackUI(this);
            uiSquare1.CellSize = new Size(_cellWidth, CellHight);
            uiSquare1.CellResolution = CellResolution;
            uiSquare1.TrackIndex = 0;
            uiSquare1.SelectedNoteChnaged += new EventHandler(trackUI_SelcectedNoteChanged);

            uiSquare2 = new TrackUI(this);
            uiSquare2.CellSize = new Size(_cellWidth, CellHight);
            uiSquare2.CellResolution = CellResolution;
            uiSquare2.TrackIndex = 1;
            uiSquare2.SelectedNoteChnaged += new EventHandler(trackUI_SelcectedNoteChanged);

            uiTriangle = new TrackUI(this);
            uiTriangle.CellSize = new Size(_cellWidth, CellHight);
            uiTriangle.CellResolution = CellResolution;
            uiTriangle.TrackIndex = 2;
            uiTriangle.SelectedNoteChnaged += new EventHandler(trackUI_SelcectedNoteChanged);

            uiNoise = new TrackUI(this);
            uiNoise.CellSize = new Size(_cellWidth, CellHight);
            uiNoise.CellResolution = CellResolution;
            uiNoise.TrackIndex = 3;
            uiNoise.SelectedNoteChnaged += new EventHandler(trackUI_SelcectedNoteChanged);
        }

        public event EventHandler SelectedNoteChanged;
        /// <summary>
        /// Runs when any row's selection changes; the sender is the row, and its note is routed
        /// through SelectedNote so this panel's own event fires.
        /// </summary>
        void trackUI_SelcectedNoteChanged(object sender, EventArgs e)
        {
            _selectedTrack = sender as TrackUI;
            if (_selectedTrack == null)
                SelectedNote = null;
            else
                SelectedNote = _selectedTrack.SelectedNote;
        }

        NoteControl _selectedNote;
        
        /// <summary>
        /// Setting the note also derives the selected track from the note's own TrackUI, or clears
        /// it for null, then raises SelectedNoteChanged, even when the same note is set again.
        /// </summary>
        public NoteControl SelectedNote
        { 
            get {return _selectedNote;}
            set
            {
                _selectedNote = value;
                if (value == null)
                    _selectedTrack = null;
                else
                    _selectedTrack = _selectedNote.TrackUI;
                OnSelectedNoteChanged();
            }
        }
        /// <summary>
        /// Read from the note rather than _selectedTrack, so it is null whenever no note is
        /// selected.
        /// </summary>
        public TrackUI SelectedTrack
        {
            get
            {
                if(_selectedNote != null)
                    return _selectedNote.TrackUI;
                else
                    return null;
            }
        }
        private void OnSelectedNoteChanged()
        {
            SelectedNoteChanged.Raise(this);
        }

        public SongTrack Square1 { get; private set; }
        public SongTrack Square2 { get; private set; }
        public SongTrack Triangle { get; private set; }
        public SongTrack Noise { get; private set; }
        
        /// <summary>
        /// Each Load method keeps the track for the public property and passes it to the matching
        /// row's note manager.
        /// </summary>
        public void LoadSquare1Track(SongTrack track)
        {
            Square1 = track;
            uiSquare1.NoteManager.LoadTrack(track);
        }
        public void LoadSquare2Track(SongTrack track)
        {
            Square2 = track;
            uiSquare2.NoteManager.LoadTrack(track);
        }
        public void LoadTriangleTrack(SongTrack track)
        {
            Triangle = track;
            uiTriangle.NoteManager.LoadTrack(track);
        }
        public void LoadNoiseTrack(SongTrack track)
        {
            Noise = track;
            uiNoise.NoteManager.LoadTrack(track);
        }

        protected override Point ScrollToControl(Control activeControl)
        {
            // Returning the current location prevents the panel from
            // scrolling to a child control when the child control is selected.
            return this.AutoScrollPosition;
        }

        
        /// <summary>
        /// Makes the client area exactly MaxRow rows (128 pixels) tall: the gap between that and
        /// the current client height is added to the outer Height, so borders and a horizontal
        /// scroll bar are taken into account.
        /// </summary>
        public void AdjustClientHeight()
        {
            int desiredHeight = CellHight * MaxRow;
            
            int adjustment = desiredHeight - ClientSize.Height; 
            this.Height += adjustment;
        }
        
        /// <summary>
        /// Width of MeasureCount cells, recomputed whenever CellWidth changes.
        /// </summary>
        int MeasureWidth;
        public int CellWidth 
        {               
            get { return _cellWidth; }
            set
            {
                // Unchanged values are ignored; the null checks cover a call made before the four
                // rows exist.
                if (value != _cellWidth)
                {
                    _cellWidth = value;
                    MeasureWidth = MeasureCount * _cellWidth;
                	if (uiSquare1 != null)
                		uiSquare1.CellSize = new Size(CellWidth, CellHight);
                	if (uiSquare2 != null)
                        uiSquare2.CellSize = new Size(CellWidth, CellHight);
                    if (uiTriangle != null)
                        uiTriangle.CellSize = new Size(CellWidth, CellHight);
                    if (uiNoise != null)
                        uiNoise.CellSize = new Size(CellWidth, CellHight);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle clipRect = e.ClipRectangle;
            Point autoScroll = AutoScrollPosition;
            // Moves the clip rectangle into content coordinates: AutoScrollPosition is zero or
            // negative when scrolled, so subtracting it adds the scroll distance.
            clipRect.Offset(-autoScroll.X, -AutoScrollPosition.Y);
            
            // First column touching the clip and one past the last, with the right edge rounded
            // up. Example with 32-pixel cells: a clip from 40 to 100 gives columns 1 up to 4, so
            // columns 1, 2 and 3 are drawn.
            int iFirstColumn = clipRect.Left / _cellWidth;
            int iEndColumn = (clipRect.Right + _cellWidth - 1) / _cellWidth;

            int iFirstRow = clipRect.Top / CellHight;
            int iEndRow = (clipRect.Bottom + CellHight - 1) / CellHight;

            // Rows below the last track are left unpainted.
            int iEndRowToDo = Math.Min(MaxRow, iEndRow);

            for (int iCol = iFirstColumn; iCol < iEndColumn; iCol++)
            {
                for (int iRow = iFirstRow; iRow < iEndRowToDo; iRow++)
                {
                    Brush fillBrush;
                    Pen linePen;

                    // Even rows (0 and 2) get the dark fill and blue beat line, odd rows the light
                    // fill and silver line.
                    bool typeNormalBeat = (iRow % 2) == 0;

                    if (typeNormalBeat)
                    {
                        fillBrush = DarkBrush;
                        linePen = DarkPen;
                    }
                    else
                    {
                        fillBrush = LightBrush;
                        linePen = LightPen;
                    }
                    Rectangle fillRect = new Rectangle(
                        iCol * _cellWidth, iRow * CellHight,
                        _cellWidth, CellHight);
                    // Back to client coordinates for drawing, undoing the offset applied to the
                    // clip rectangle.
                    fillRect.Offset(AutoScrollPosition);
                    e.Graphics.FillRectangle(fillBrush, fillRect);
                    // A vertical line one pixel inside the cell's right edge, stopping 12 pixels
                    // short of top and bottom (8 pixels long at height 32).
                    e.Graphics.DrawLine(linePen, 
                        fillRect.Right - 1, fillRect.Top + 12,
                        fillRect.Right - 1, fillRect.Bottom - 12);
                    
                }
            }
        }
    }
}
