/*
 * Lets the user pick a dump preset, adjust its checked items and bank, and save the dump text to a
 * file. Picking a preset loads its selection into the tree, and its bank and all-banks flag into
 * the controls. GetDump reads the tree back into a fresh selection, runs one BankDumper per bank
 * and joins their text in bank order.
 */
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace MetTune
{
	/// <summary>
	/// Chooses songs and tables to dump, from a preset or by hand, and writes the dump to a file.
	/// </summary>
	class DumpForm : Form
	{
		MetroidRom _rom;
		DumpSelectUI _selectUI;
		internal TreeView Tree = new TreeView { CheckBoxes = true, Dock = DockStyle.Fill };
		internal ListBox PresetList = new ListBox { DisplayMember = "Name", Width = 180, Height = 260 };
		internal NumericUpDown BankBox = new NumericUpDown { Maximum = 5, Width = 50 };
		internal CheckBox AllBanksBox = new CheckBox { Text = "All banks" };

		public DumpForm(MetroidRom rom)
		{
			_rom = rom;
			Text = "Dump";
			ClientSize = new System.Drawing.Size(460, 420);
			_selectUI = new DumpSelectUI(Tree);
			_selectUI.PopulateTreeView();

			// Each public static field of DumperPreset becomes one list entry. The list shows the
			// field's name, and Preset reads the field's value.
			foreach (FieldInfo preset in typeof(DumperPreset).GetFields(BindingFlags.Public | BindingFlags.Static))
				PresetList.Items.Add(preset);
			PresetList.SelectedIndexChanged += delegate { PresetChosen(); };
			// Set after the handler is wired, so the first preset fills the tree and bank controls
			// before the form shows.
			PresetList.SelectedIndex = 0;

			Button ok = new Button { Text = "OK" };
			ok.Click += delegate { OkClicked(); };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			AcceptButton = ok;
			CancelButton = cancel;

			FlowLayoutPanel side = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 200, FlowDirection = FlowDirection.TopDown };
			side.Controls.AddRange(new Control[] {
				new Label { Text = "Preset", AutoSize = true }, PresetList,
				new Label { Text = "Bank", AutoSize = true }, BankBox, AllBanksBox, ok, cancel });
			Controls.Add(Tree);
			Controls.Add(side);
		}

		DumperPreset Preset
		{
			get { return (DumperPreset)((FieldInfo)PresetList.SelectedItem).GetValue(null); }
		}

		void PresetChosen()
		{
			DumperPreset preset = Preset;
			_selectUI.SetSelection(preset.DumpSelection);
			BankBox.Value = preset.Context.Bank;
			AllBanksBox.Checked = preset.AllBanks;
		}

		/// <summary>
		/// Dumps the checked songs and tables of the chosen bank, or of each music bank in order.
		/// </summary>
		internal string GetDump()
		{
			// A new selection, since the presets' own are shared.
			DumpSelection selection = new DumpSelection();
			_selectUI.GetSelection(selection);
			// With All banks checked, banks 0 through 5 are dumped in turn. Otherwise only the
			// bank in the box is dumped, and it may differ from the preset's bank.
			int first = AllBanksBox.Checked ? 0 : (int)BankBox.Value;
			int last = AllBanksBox.Checked ? 5 : first;
			SongContext presetContext = Preset.Context;
			StringBuilder dump = new StringBuilder();
			for (int bank = first; bank <= last; bank++)
			{
				// Each bank gets its own copy of the preset's context, so overwriting Bank leaves
				// the preset unchanged.
				SongContext context = presetContext.Clone();
				context.Bank = bank;
				dump.Append(new BankDumper(_rom, context, selection).GetBankDump());
			}
			return dump.ToString();
		}

		void OkClicked()
		{
			using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*" })
			{
				// Cancelling the save dialog leaves this form open.
				if (dialog.ShowDialog(this) != DialogResult.OK) return;
				File.WriteAllText(dialog.FileName, GetDump());
			}
			DialogResult = DialogResult.OK;
		}
	}
}
