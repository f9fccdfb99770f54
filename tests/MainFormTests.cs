/*
 * Drives the main window end to end: each test writes a generated image to a temporary file, opens
 * it through Open, edits notes by focusing grid controls and setting the pitch and length boxes,
 * then saves and checks the bytes on disk. Window messages are gathered in a list, so a test can
 * assert silence or exactly one report.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MetTune.Tests
{
	public class MainFormTests
	{
		/// <summary>Opens the file in a shown main window whose messages are collected.</summary>
		internal static MainForm Open(string path, List<string> messages)
		{
			MainForm form = new MainForm();
			// The hook is set before OpenRom, so a failed load still reports into the list.
			form.ShowMessage = messages.Add;
			form.Show();
			form.OpenRom(path);
			return form;
		}

		static NoteControl[] Notes(MainForm form, int track)
		{
			return form.Grid.Controls.OfType<NoteControl>().Where(n => n.TrackUI.TrackIndex == track).ToArray();
		}

		/// <summary>Picks the note as a click does, by focusing it.</summary>
		static void Pick(MainForm form, NoteControl note)
		{
			note.Focus();
			// DoEvents lets the focus change be processed before SelectedNote is checked.
			Application.DoEvents();
			Assert.Same(note, form.Grid.SelectedNote);
		}

		[Fact]
		public void PickedNotesAreChangedOnTheGridAndSaved()
		{
			string path = TestRom.Write(TestRom.Create());
			var messages = new List<string>();
			using (MainForm form = Open(path, messages))
			{
				// Track 0 shows eight notes: three before the loop, the loop's two notes once per
				// pass for count 2, then the last note; so indexes 3 and 5 draw the same loop
				// note.
				Assert.Equal(new[] { 8, 4, 2, 4 }, Enumerable.Range(0, 4).Select(t => Notes(form, t).Length));
				NoteControl looped = Notes(form, 0)[3];
				Pick(form, looped);
				form.PitchBox.Value = 0x2A;
				Assert.Equal("A3", looped.NoteName);
				((INoteControl)Notes(form, 0)[5]).UpdateNotePitch();
				Assert.Equal("A3", Notes(form, 0)[5].NoteName);

				int left = Notes(form, 0)[7].Left, width = Notes(form, 0)[5].Width;
				form.LengthBox.Value = 8;
				Pick(form, Notes(form, 0)[4]);
				form.LengthBox.Value = 8;
				Assert.True(Notes(form, 0)[5].Width > width);
				Assert.True(Notes(form, 0)[7].Left > left);

				Pick(form, Notes(form, 0)[5]);
				Assert.False(form.PitchBox.Enabled);
				form.SaveRom();
			}
			Assert.Empty(messages);
			// Both loop notes are now 8 long, so one B1 replaces B0, and the first loop pitch is
			// 2A; the track stays 12 bytes.
			byte[] track = { 0xB1, 0x18, 0x1A, 0x1C, 0xC2, 0xB1, 0x2A, 0x22, 0xFF, 0xB2, 0x24, 0x00 };
			Assert.Equal(track, File.ReadAllBytes(path).Skip(TestRom.TrackOffset(0)).Take(12));
			using (MainForm form = Open(path, messages))
			{
				Assert.Equal("A3", Notes(form, 0)[5].NoteName);
				form.SongBox.SelectedIndex = 0;
				Assert.Empty(form.Grid.Controls.OfType<NoteControl>());
			}
		}

		[Fact]
		public void SaveLeavesOutTracksThatGrewOrCanNotBeWrittenAndSavesTheRest()
		{
			string path = TestRom.Write(TestRom.Create());
			var messages = new List<string>();
			using (MainForm form = Open(path, messages))
			{
				Pick(form, Notes(form, 0)[7]);
				form.LengthBox.Value = 7;
				Pick(form, Notes(form, 1)[0]);
				form.LengthBox.Value = 8;
				Pick(form, Notes(form, 2)[0]);
				form.PitchBox.Value = 0x44;
				form.SaveRom();
			}
			// Both failures arrive in one message: length 7 has no table entry, and lengthening
			// the first of four length-4 notes needs an extra length byte.
			Assert.Contains("Square 1 was not written: No entry of the note length table holds the length 07.", messages.Single());
			Assert.Contains("Square 2 was not written: it grew from 6 to 7 bytes.", messages.Single());
			byte[] saved = File.ReadAllBytes(path);
			Assert.Equal(TestRom.Tracks[0], saved.Skip(TestRom.TrackOffset(0)).Take(12));
			Assert.Equal(TestRom.Tracks[1], saved.Skip(TestRom.TrackOffset(1)).Take(6));
			Assert.Equal(0x44, saved[TestRom.TrackOffset(2) + 1]);
		}

		[Fact]
		public void AFileTooShortForTheBanksItsHeaderNamesIsRefused()
		{
			// The header from Create names eight banks, but only seven follow it.
			string path = TestRom.Write(TestRom.Create().Take(0x10 + 7 * 0x4000).ToArray());
			var messages = new List<string>();
			using (MainForm form = Open(path, messages))
			{
				Assert.Null(form.Grid);
			}
			Assert.Contains("too short", messages.Single());
		}
	}
}
