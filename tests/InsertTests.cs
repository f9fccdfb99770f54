/*
 * Inserts edited or broken dump text through MainForm and checks the saved file byte by byte
 * against the image it started from.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MetTune.Tests
{
	public class InsertTests
	{
		static string WriteText(string text)
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void AnEditedDumpInsertsShowsAndSaves()
		{
			byte[] original = TestRom.Create();
			string path = TestRom.Write(original);
			string text;
			using (DumpForm dialog = new DumpForm(new MetroidRom(TestRom.Create())))
			{
				dialog.PresetList.SelectedIndex = 1;
				dialog.Tree.Nodes[0x12].Checked = true;
				text = dialog.GetDump();
			}
			// Three edits: the second note's pitch goes from C#3 to D3, one volume table byte goes
			// from 03 to 09, and Repeat goes from True to False.
			text = text.Replace("        C3 C#3", "        C3 D3").Replace("01 02 03 04 F0", "01 02 09 04 F0")
				.Replace("[Repeat:          True]", "[Repeat:          False]");

			var messages = new List<string>();
			using (MainForm form = MainFormTests.Open(path, messages))
			{
				form.InsertFile(WriteText(text));
				Assert.Equal("D3", form.Grid.Controls.OfType<NoteControl>().ElementAt(1).NoteName);
				form.SaveRom();
			}
			Assert.Empty(messages);
			byte[] saved = File.ReadAllBytes(path);
			int[] changed = { TestRom.TrackOffset(0) + 2, TestRom.Offset(1, 0xBC02), TestRom.Offset(1, 0xBD31 + 13 * 0xA + 1) };
			// Only the three edited bytes may differ in the saved file.
			Assert.Equal(changed, Enumerable.Range(0, saved.Length).Where(i => saved[i] != original[i]));
			// 0x1C is twice index 14, which is D3 in Program.NoteNames; 0x09 is the edited volume
			// byte; 0x00 goes with Repeat False.
			Assert.Equal(new byte[] { 0x1C, 0x09, 0x00 }, changed.Select(i => saved[i]));
		}

		[Theory]
		[InlineData("<Context>\n[Bank: 1]\nfoo\n[Song: A]\n", "Line 4: Tag not at top of section")]
		[InlineData("<Context>\n[Bank: 1]\n[Bogus: 2]\n", "Line 3: Unrecognized tag (Bogus)")]
		[InlineData("<Context>\n[Bank: 1]\n<VolumeTable>\n[Table: 0]\n01 02 09 04 F0\n<Song>\n[Song: A]\n[Repeat: Maybe]\n",
			"Error with tag [Repeat] in section <Song>: Invalid value")]
		public void AFileThatFailsIsReportedAndLeavesTheRomAsItWas(string text, string expected)
		{
			byte[] original = TestRom.Create();
			string path = TestRom.Write(original);
			var messages = new List<string>();
			using (MainForm form = MainFormTests.Open(path, messages))
			{
				// The first two texts fail parsing and the third fails the insert. Either way one
				// message is shown, and with no track changed, SaveRom writes the image back
				// unchanged.
				form.InsertFile(WriteText(text));
				form.SaveRom();
			}
			Assert.Contains(expected, messages.Single());
			Assert.Equal(original, File.ReadAllBytes(path));
		}
	}
}
