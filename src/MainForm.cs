/*
 * Hosts the editor. Opening an image builds a MetroidRom, and every change of bank or song, and
 * every insert, rebuilds the note grid from the four track pointers of the chosen song. Edits made
 * through the pitch and length boxes change the loaded SongTrack objects and mark their track as
 * changed. SaveRom writes only changed tracks back to where they were read, and only when they
 * still fit, then writes the whole image to the file it came from. Inserting parses a text file
 * and applies it to a copy of the image, which replaces the open one only on success.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MetTune.Insert;
using Romulus.Nes;

namespace MetTune
{
	/// <summary>
	/// The main window: opens a ROM, shows one song on the note grid, edits its notes and saves.
	/// </summary>
	class MainForm : Form
	{
		/// <summary>
		/// Indexed by BankBox.SelectedIndex, so the order must match BankNames.
		/// </summary>
		static readonly SongContext[] Banks = {
			ContextPresets.TitleBank, ContextPresets.BristarBank, ContextPresets.NorfairBank,
			ContextPresets.TourianBank, ContextPresets.KraidBank, ContextPresets.RidleyBank };
		static readonly string[] BankNames = { "Title", "Brinstar", "Norfair", "Tourian", "Kraid", "Ridley" };
		/// <summary>
		/// Indexed like _tracks and like the pointer and loader arrays in ShowSong.
		/// </summary>
		static readonly string[] TrackNames = { "Square 1", "Square 2", "Triangle", "Noise" };

		MetroidRom _rom;
		string _romPath;
		ToolStripMenuItem _saveItem, _dumpItem, _insertItem;
		Panel _songPanel = new Panel { Dock = DockStyle.Fill };
		internal ComboBox BankBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		internal ComboBox SongBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
		Label _noteLabel = new Label { AutoSize = true, Padding = new Padding(12, 6, 0, 0) };
		internal NumericUpDown PitchBox = new NumericUpDown { Maximum = 0xFF, Hexadecimal = true, Width = 50 };
		internal NumericUpDown LengthBox = new NumericUpDown { Maximum = 0xFF, Width = 50 };
		internal MusicGrid Grid;
		bool _showingNote;

		SongProperties _props;
		SongTrack[] _tracks = new SongTrack[4];
		/// <summary>
		/// File offsets each track was read from, where SaveRom writes it back.
		/// </summary>
		int[] _trackOffsets = new int[4];
		/// <summary>The bytes each track took when it was loaded: the room it has.</summary>
		int[] _trackByteCounts = new int[4];
		/// <summary>
		/// Set by EditNote; cleared when a song is shown and when SaveRom writes the track.
		/// </summary>
		bool[] _trackChanged = new bool[4];

		/// <summary>Shows a message to the user.</summary>
		internal Action<string> ShowMessage = text => MessageBox.Show(text, "MetTune");

		public MainForm()
		{
			Text = "MetTune";
			ClientSize = new Size(800, 200);

			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			file.DropDownItems.Add("&Open ROM...", null, delegate { OpenRomClicked(); });
			_saveItem = (ToolStripMenuItem)file.DropDownItems.Add("&Save ROM", null, delegate { SaveRom(); });
			_dumpItem = (ToolStripMenuItem)file.DropDownItems.Add("&Dump...", null, delegate { DumpClicked(); });
			_insertItem = (ToolStripMenuItem)file.DropDownItems.Add("&Insert...", null, delegate { InsertClicked(); });
			// These need an open ROM, so they stay disabled until OpenRom succeeds.
			_saveItem.Enabled = _dumpItem.Enabled = _insertItem.Enabled = false;
			menu.Items.Add(file);

			FlowLayoutPanel tools = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			for (int i = 0; i < BankNames.Length; i++)
				BankBox.Items.Add(i.ToString() + " - " + BankNames[i]);
			for (int i = 0; i < SongSelectUI.SongNames.Length; i++)
				SongBox.Items.Add(i.ToString("X") + " - " + SongSelectUI.SongNames[i]);
			// Set before the handlers are wired, so no song is loaded while the form is built.
			BankBox.SelectedIndex = 1;
			SongBox.SelectedIndex = 0xA;
			BankBox.SelectedIndexChanged += delegate { ShowSong(); };
			SongBox.SelectedIndexChanged += delegate { ShowSong(); };
			PitchBox.ValueChanged += delegate { EditNote(true); };
			LengthBox.ValueChanged += delegate { EditNote(false); };
			tools.Controls.AddRange(new Control[] {
				new Label { Text = "Bank", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, BankBox,
				new Label { Text = "Song", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, SongBox,
				_noteLabel, PitchBox, new Label { Text = "Length", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, LengthBox });

			Bitmap[] pictures = { Properties.Resources.square, Properties.Resources.square, Properties.Resources.triangle, Properties.Resources.Noise };
			for (int i = 0; i < pictures.Length; i++)
				_songPanel.Controls.Add(new PictureBox { Image = pictures[i], Bounds = new Rectangle(8, 8 + 32 * i, 16, 16) });

			Controls.Add(_songPanel);
			Controls.Add(tools);
			Controls.Add(menu);
			// With no grid yet, this shows "No note picked" and disables both boxes.
			ShowNote();
		}

		void OpenRomClicked()
		{
			using (OpenFileDialog dialog = new OpenFileDialog { Filter = "NES ROM (*.nes)|*.nes|All files (*.*)|*.*" })
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
					OpenRom(dialog.FileName);
			}
		}

		void DumpClicked()
		{
			using (DumpForm dialog = new DumpForm(_rom))
				dialog.ShowDialog(this);
		}

		void InsertClicked()
		{
			using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*" })
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
					InsertFile(dialog.FileName);
			}
		}

		/// <summary>
		/// Inserts a music text file into a copy of the image, which becomes the open ROM only when
		/// the whole insert succeeds.
		/// </summary>
		internal void InsertFile(string path)
		{
			FileParserResult result;
			using (StreamReader reader = new StreamReader(path))
				result = FileParser.ParseFile(reader, FileType.MetroidMusicType);
			if (result.Errors.Count > 0)
			{
				StringBuilder message = new StringBuilder("The file was not inserted:");
				foreach (FileParseError error in result.Errors)
				{
					message.AppendLine();
					message.Append("Line " + error.Line + ": " + error.ErrorType.ToString().Replace('_', ' '));
					if (error.Details != null)
						message.Append(" (" + error.Details + ")");
				}
				ShowMessage(message.ToString());
				return;
			}

			// The insert works on a clone of the bytes, so an InserterException partway through
			// leaves the open image untouched.
			MetroidRom copy = new MetroidRom((byte[])((byte[])_rom).Clone());
			try
			{
				new BankInserter(copy).Insert(result);
			}
			catch (InserterException error)
			{
				ShowMessage("The file was not inserted: " + error.Message);
				return;
			}
			// ShowSong then reloads the grid from the new image, which drops unsaved grid edits
			// and clears every changed flag.
			_rom = copy;
			ShowSong();
		}

		internal void OpenRom(string path)
		{
			try
			{
				// MetroidRom throws ArgumentException when the file is shorter than its header's
				// bank count needs. In that case the previous ROM, path and title stay as they
				// were.
				_rom = new MetroidRom(File.ReadAllBytes(path));
			}
			catch (ArgumentException error)
			{
				ShowMessage(path + ": " + error.Message);
				return;
			}
			_romPath = path;
			Text = "MetTune - " + Path.GetFileName(path);
			_saveItem.Enabled = _dumpItem.Enabled = _insertItem.Enabled = true;
			ShowSong();
		}

		/// <summary>
		/// Shows the chosen song on a new grid, since a grid's tracks can not be unloaded.
		/// </summary>
		void ShowSong()
		{
			if (_rom == null) return;

			if (Grid != null)
			{
				_songPanel.Controls.Remove(Grid);
				Grid.Dispose();
			}
			// The grid spans the panel to the right of the 32-pixel column of channel pictures.
			Grid = new MusicGrid { Bounds = new Rectangle(32, 0, _songPanel.ClientSize.Width - 32, 100), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
			Grid.SelectedNoteChanged += delegate { ShowNote(); };
			_songPanel.Controls.Add(Grid);
			Grid.AdjustClientHeight();

			// A copy, so setting SongIndex leaves the shared bank preset as it was.
			SongContext context = Banks[BankBox.SelectedIndex].Clone();
			context.SongIndex = SongBox.SelectedIndex;
			_props = new SongProperties(_rom, context);
			pCpu[] pointers = { _props.Sq1Track, _props.Sq2Track, _props.TriangleTrack, _props.NoiseTrack };
			Action<SongTrack>[] loaders = { Grid.LoadSquare1Track, Grid.LoadSquare2Track, Grid.LoadTriangleTrack, Grid.LoadNoiseTrack };
			for (int i = 0; i < pointers.Length; i++)
			{
				_tracks[i] = null;
				_trackChanged[i] = false;
				pHRom offset = _props.Bank.ToOffset(pointers[i]);
				// A track whose pointer is zero, or which the bank can not map to a file offset,
				// stays null: it is not shown, edited or saved.
				if (pointers[i].Address == 0 || offset.IsInvalid) continue;

				SongTrack.SongError error;
				// Reading stops at the end byte or at the first fault. The error is not checked,
				// so a faulty track shows what was read before the fault.
				_tracks[i] = SongTrack.LoadTrack((byte[])_rom, (int)offset, (byte[])_rom, NoteLengthOffset, out error);
				_trackOffsets[i] = (int)offset;
				// The loaded size is the room the track has, and SaveRom refuses to write it any
				// larger.
				_trackByteCounts[i] = _tracks[i].GetByteCount();
				loaders[i](_tracks[i]);
			}
			ShowNote();
		}

		int NoteLengthOffset { get { return (int)_props.Bank.ToOffset(_props.NoteLengthAddress); } }

		void ShowNote()
		{
			NoteControl note = Grid == null ? null : Grid.SelectedNote;
			// Guards EditNote, since setting the boxes' values below raises their ValueChanged
			// events.
			_showingNote = true;
			if (note == null)
			{
				_noteLabel.Text = "No note picked";
			}
			else
			{
				_noteLabel.Text = "Note " + note.NoteName + "  Pitch $";
				PitchBox.Value = note.NoteIndex;
				LengthBox.Value = note.NoteLength;
			}
			// A repeated note takes its pitch and length from the note it repeats.
			PitchBox.Enabled = LengthBox.Enabled = note != null && note.Note is SongNote;
			_showingNote = false;
		}

		void EditNote(bool pitch)
		{
			// Ignores the ValueChanged events raised while ShowNote fills the boxes.
			if (_showingNote) return;

			NoteControl note = Grid.SelectedNote;
			if (pitch)
				note.NoteIndex = (byte)PitchBox.Value;
			else
				note.NoteLength = (byte)LengthBox.Value;
			_trackChanged[note.TrackUI.TrackIndex] = true;
			// Refreshes the label and boxes from the edited note.
			ShowNote();
		}

		/// <summary>
		/// Writes the changed tracks of the shown song into the image, then the image to its file.
		/// </summary>
		internal void SaveRom()
		{
			byte[] data = (byte[])_rom;
			string refused = string.Empty;
			for (int i = 0; i < _tracks.Length; i++)
			{
				if (_tracks[i] == null || !_trackChanged[i]) continue;

				int byteCount = _tracks[i].GetByteCount();
				// A track may shrink but not grow. One loaded at 20 bytes that now takes 22 is
				// skipped with "grew from 20 to 22 bytes" and stays marked changed, so a later
				// save tries again.
				if (byteCount > _trackByteCounts[i])
				{
					refused += TrackNames[i] + " was not written: it grew from " + _trackByteCounts[i] + " to " + byteCount + " bytes.\n";
					continue;
				}
				// Written apart first, since a write that fails leaves what it wrote so far.
				byte[] bytes = new byte[byteCount];
				try
				{
					// The note length table is read from the image itself, at the song's table
					// offset.
					_tracks[i].WriteTrack(bytes, 0, data, NoteLengthOffset);
				}
				catch (SongTrackInsertException error)
				{
					refused += TrackNames[i] + " was not written: " + error.Message + "\n";
					continue;
				}
				// Only byteCount bytes go over the old track, so when the old track was longer,
				// its bytes past that point stay in the image.
				bytes.CopyTo(data, _trackOffsets[i]);
				_trackChanged[i] = false;
			}
			// The image is written even when some tracks were refused, and it also carries any
			// earlier insert.
			File.WriteAllBytes(_romPath, data);
			if (refused.Length > 0)
				ShowMessage(refused + "The rest was saved.");
		}
	}
}
