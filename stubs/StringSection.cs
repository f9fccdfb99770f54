// Stands in for the Romulus library's StringSection, written from this program's calls to it.
namespace Romulus
{
	/// <summary>
	/// A view of part of a string, made without copying. A section made from null is empty.
	/// </summary>
	public struct StringSection
	{
		readonly string _text;
		readonly int _start;
		readonly int _length;

		public static readonly StringSection Empty = new StringSection(string.Empty, 0, 0);

		StringSection(string text, int start, int length)
		{
			_text = text;
			_start = start;
			_length = length;
		}

		public static implicit operator StringSection(string text)
		{
			return new StringSection(text, 0, text == null ? 0 : text.Length);
		}

		public int Length { get { return _length; } }

		public bool IsNullOrEmpty { get { return _length == 0; } }

		public char this[int index]
		{
			get
			{
				if (index < 0 || index >= _length) throw new System.IndexOutOfRangeException();
				return _text[_start + index];
			}
		}

		public StringSection Substring(int start)
		{
			return Substring(start, _length - start);
		}

		public StringSection Substring(int start, int length)
		{
			if (start < 0 || length < 0 || start + length > _length) throw new System.ArgumentOutOfRangeException("start");
			return new StringSection(_text, _start + start, length);
		}

		public StringSection TrimLeft()
		{
			int i = 0;
			while (i < _length && char.IsWhiteSpace(this[i])) i++;
			return Substring(i);
		}

		/// <summary>Returns the index within this section of the first such character, or -1.</summary>
		public int IndexOf(char c)
		{
			if (_length == 0) return -1;
			int i = _text.IndexOf(c, _start, _length);
			return i < 0 ? -1 : i - _start;
		}

		public bool Equals(string text)
		{
			return text != null && text.Length == _length && string.CompareOrdinal(_text, _start, text, 0, _length) == 0;
		}

		public override string ToString()
		{
			return _length == 0 ? string.Empty : _text.Substring(_start, _length);
		}
	}
}
