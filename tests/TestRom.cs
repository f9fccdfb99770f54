using System;
using System.IO;

namespace MetTune.Tests
{
	/// <summary>
	/// Builds a small ROM image: eight banks, and in each music bank volume tables, note tables,
	/// and songs 4 and A playing the four tracks below. The other songs are unused.
	/// </summary>
	static class TestRom
	{
		public static readonly byte[][] Tracks = {
			new byte[] { 0xB1, 0x18, 0x1A, 0x1C, 0xC2, 0xB0, 0x20, 0x22, 0xFF, 0xB2, 0x24, 0x00 },
			new byte[] { 0xB0, 0x30, 0x32, 0x34, 0x36, 0x00 },
			new byte[] { 0xB2, 0x40, 0x42, 0x00 },
			new byte[] { 0xB0, 0x04, 0x06, 0x04, 0x06, 0x00 } };

		/// <summary>The note length table of songs 4 and A.</summary>
		public static readonly byte[] Lengths = { 4, 8, 16, 32, 6, 12, 24, 48, 3, 9, 18, 36, 5, 10, 20, 40 };

		public static int Offset(int bank, int address)
		{
			return 0x10 + bank * 0x4000 + address - 0x8000;
		}

		/// <summary>The file offset of a track of song A in bank 1.</summary>
		public static int TrackOffset(int track)
		{
			return Offset(1, 0xA000 + track * 0x40);
		}

		public static byte[] Create()
		{
			byte[] rom = new byte[0x10 + 8 * 0x4000];
			new byte[] { 0x4E, 0x45, 0x53, 0x1A, 8, 0, 0x12 }.CopyTo(rom, 0);
			for (int bank = 0; bank < 6; bank++)
			{
				for (int table = 0; table < 5; table++)
				{
					int address = 0xBC00 + table * 0x10;
					Put(rom, bank, 0xBCB0 + table * 2, (byte)address, (byte)(address >> 8));
					Put(rom, bank, address, 1, 2, (byte)(3 + table), 4, 0xF0);
				}
				for (int i = 0; i < 0x80; i++)
					rom[Offset(bank, 0xBE77) + i] = (byte)(i * 3);
				Lengths.CopyTo(rom, Offset(bank, 0xBEF7));
				for (int song = 0; song < 12; song++)
					Put(rom, bank, 0xBD31 + 13 * song, 0, 0, 0, 0, 0, 0x00, 0x01, 0x00, 0x03, 0x00, 0x05, 0x00, 0x07);
				for (int track = 0; track < 4; track++)
				{
					int address = 0xA000 + track * 0x40;
					Put(rom, bank, address, Tracks[track]);
					Put(rom, bank, 0xBD31 + 13 * 4 + 5 + track * 2, (byte)address, (byte)(address >> 8));
					Put(rom, bank, 0xBD31 + 13 * 0xA + 5 + track * 2, (byte)address, (byte)(address >> 8));
				}
				Put(rom, bank, 0xBD31 + 13 * 0xA + 1, 0xFF, 0x10, 1, 2);
			}
			return rom;
		}

		static void Put(byte[] rom, int bank, int address, params byte[] data)
		{
			data.CopyTo(rom, Offset(bank, address));
		}

		/// <summary>Writes the data to a new temporary file and returns its path.</summary>
		public static string Write(byte[] data)
		{
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, data);
			return path;
		}
	}
}
