using System;
using Romulus.Nes;
using Romulus.Nes.Mappers;

namespace MetTune
{
	/// <summary>
	/// An iNES image of the game: a 16-byte header, then the 16 KB banks that its byte 4 names.
	/// </summary>
	public class MetroidRom
	{
		const int HeaderSize = 0x10;
		const int BankSize = 0x4000;
		byte[] _data;

		public MetroidRom(byte[] data)
		{
			if (data.Length < HeaderSize || data.Length < HeaderSize + data[4] * BankSize)
				throw new ArgumentException("The file is too short for the banks its header names.");

			_data = data;
			Mappers = new Mmc1[data[4]];
			for (int i = 0; i < Mappers.Length; i++)
				Mappers[i] = new Mmc1(data, i, Mappers.Length);
		}

		/// <summary>One mapper for each bank, with that bank selected.</summary>
		public Mmc1[] Mappers { get; private set; }

		public static explicit operator byte[](MetroidRom rom)
		{
			return rom._data;
		}

		/// <summary>
		/// Counts the bytes of a volume table, up to and including its first byte of $F0 or more.
		/// </summary>
		public int GetVolumeTableLength(pHRom offset)
		{
			int start = (int)offset;
			int end = start;
			while (_data[end] < 0xF0) end++;
			return end - start + 1;
		}
	}
}
