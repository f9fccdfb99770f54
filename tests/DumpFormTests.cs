/*
 * Checks that a dump follows the chosen preset, hand changes to the tree and bank, and the
 * all-banks flag, by parsing each dump back and comparing its section names and tags.
 */
using System.IO;
using System.Linq;
using MetTune.Insert;
using Xunit;

namespace MetTune.Tests
{
	public class DumpFormTests
	{
		static FileParserResult Parse(string text)
		{
			FileParserResult result = FileParser.ParseFile(new StringReader(text), FileType.MetroidMusicType);
			// Every dump must parse back with no errors.
			Assert.Empty(result.Errors);
			return result;
		}

		static string[] Names(FileParserResult result)
		{
			return result.Sections.Select(s => s.SectionType.SectionName).ToArray();
		}

		[Fact]
		public void PresetAndHandChangedSelectionsDumpWhatIsChecked()
		{
			using (DumpForm dialog = new DumpForm(new MetroidRom(TestRom.Create())))
			{
				dialog.PresetList.SelectedIndex = 1;
				Assert.Equal(1, dialog.BankBox.Value);
				FileParserResult result = Parse(dialog.GetDump());
				Assert.Equal(new[] { "Context", "Song", "Track", "Track", "Track", "Track" }, Names(result));
				Assert.Equal(new[] { "    :08", "        C3 C#3" }, result.Sections[2].Content.Skip(5).Take(2));

				dialog.Tree.Nodes[0xA].Nodes[3].Checked = false;
				dialog.Tree.Nodes[0xA].Nodes[4].Checked = false;
				dialog.Tree.Nodes[0x12].Checked = true;
				dialog.BankBox.Value = 2;
				result = Parse(dialog.GetDump());
				// With song 0xA's items 3 and 4 unchecked and node 0x12 checked, the dump has no
				// Song section, three Tracks and five VolumeTable sections.
				Assert.Equal(new[] { "Context", "Track", "Track", "Track" }.Concat(Enumerable.Repeat("VolumeTable", 5)), Names(result));
				// The bank comes from the box, not from the preset.
				Assert.Equal("2", result.Sections[0].Tags[0].Value);

				dialog.PresetList.SelectedIndex = dialog.PresetList.Items.Count - 1;
				Assert.True(dialog.AllBanksBox.Checked);
				result = Parse(dialog.GetDump());
				Assert.Equal(new[] { "0", "1", "2", "3", "4", "5" }, result.Sections.Where(s => s.SectionType == SectionType.ContextSection).Select(s => s.Tags[0].Value));
				// Six banks with six sections each.
				Assert.Equal(6 * 6, result.Sections.Count);
			}
			// The BristarTheme selection keeps its Noise flag despite the unchecked tree items,
			// since GetDump reads the tree into a new selection.
			Assert.True(DumpSelectionPresets.BristarTheme.Songs.Single().Noise);
		}
	}
}
