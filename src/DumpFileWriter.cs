using System.Collections.Generic;
using System.Text;

namespace MetTune
{
	/// <summary>
	/// Writes the text of a dump file: section headers, tags, and content lines.
	/// </summary>
	class DumpFileWriter
	{
		/// <summary>Tags written between BeginTagGroup and EndTagGroup, held until the group ends.</summary>
		List<KeyValuePair<string, string>> _tagGroup;

		public DumpFileWriter()
		{
			Text = new StringBuilder();
		}

		public StringBuilder Text { get; private set; }

		/// <summary>Writes the header line "&lt;name&gt;".</summary>
		public void WriteSection(string name)
		{
			Text.AppendLine("<" + name + ">");
		}

		/// <summary>Writes the line "[name: value]", or keeps it for the open tag group.</summary>
		public void WriteTag(string name, string value)
		{
			if (_tagGroup != null)
				_tagGroup.Add(new KeyValuePair<string, string>(name, value));
			else
				Text.AppendLine("[" + name + ": " + value + "]");
		}

		public void BeginTagGroup()
		{
			_tagGroup = new List<KeyValuePair<string, string>>();
		}

		/// <summary>Writes the group's tags, one a line, with their values lined up.</summary>
		public void EndTagGroup()
		{
			int width = 0;
			foreach (var tag in _tagGroup)
				width = System.Math.Max(width, tag.Key.Length);
			foreach (var tag in _tagGroup)
				Text.AppendLine("[" + tag.Key + ": " + new string(' ', width - tag.Key.Length) + tag.Value + "]");
			_tagGroup = null;
		}

		public void Write(string text)
		{
			Text.Append(text);
		}

		public void WriteLine()
		{
			Text.AppendLine();
		}

		public void WriteLine(string text)
		{
			Text.AppendLine(text);
		}

		public override string ToString()
		{
			return Text.ToString();
		}
	}
}
