using System;
using System.Windows.Forms;
using Romulus;

namespace MetTune
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}

		/// <summary>
		/// The names of the game's notes, by pitch index / 2. The game's table skips D#2, and index 1
		/// is the rest.
		/// </summary>
		public static readonly string[] NoteNames = CreateNoteNames();

		static string[] CreateNoteNames()
		{
			string[] letters = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
			string[] names = new string[128];
			names[0] = "A1";
			names[1] = "-";
			names[2] = "C#2";
			names[3] = "D2";
			// From index 4, E2, each name is the next semitone.
			for (int i = 4; i < names.Length; i++)
			{
				int semitone = 24 + i;
				names[i] = letters[semitone % 12] + (semitone / 12).ToString();
			}
			return names;
		}

		/// <summary>Returns the index of the note name, ignoring case, or -1.</summary>
		public static int GetNoteIndex(StringSection name)
		{
			string text = name.ToString();
			for (int i = 0; i < NoteNames.Length; i++)
			{
				if (NoteNames[i].Equals(text, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}
	}
}
