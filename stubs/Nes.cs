// Stands in for the NES types of the Romulus library, written from this program's calls to them.
namespace Romulus.Nes
{
	/// <summary>A CPU address.</summary>
	public struct pCpu
	{
		public static readonly pCpu NullPointer = new pCpu();

		public ushort Address { get; private set; }

		public static explicit operator pCpu(int address)
		{
			return new pCpu { Address = (ushort)address };
		}

		public static explicit operator ushort(pCpu pointer)
		{
			return pointer.Address;
		}

		public static pCpu operator +(pCpu pointer, int bytes)
		{
			return (pCpu)(pointer.Address + bytes);
		}

		public static pCpu operator ++(pCpu pointer)
		{
			return pointer + 1;
		}
	}

	/// <summary>An offset into the ROM file, header included; negative where no ROM byte is mapped.</summary>
	public struct pHRom
	{
		readonly int _offset;

		public pHRom(int offset)
		{
			_offset = offset;
		}

		public bool IsInvalid { get { return _offset < 0; } }

		public static explicit operator int(pHRom offset)
		{
			return offset._offset;
		}
	}

	/// <summary>Maps the CPU's view of ROM onto the file.</summary>
	public abstract class Mapper
	{
		protected readonly byte[] Rom;

		protected Mapper(byte[] rom)
		{
			Rom = rom;
		}

		public abstract pHRom ToOffset(pCpu address);

		public byte this[pCpu address]
		{
			get { return Rom[(int)ToOffset(address)]; }
			set { Rom[(int)ToOffset(address)] = value; }
		}

		/// <summary>Reads a pointer, low byte first.</summary>
		public pCpu GetPointer(pCpu address)
		{
			return (pCpu)(this[address] | this[address + 1] << 8);
		}

		public void SetPointer(pCpu address, pCpu value)
		{
			this[address] = (byte)value.Address;
			this[address + 1] = (byte)(value.Address >> 8);
		}

		public PointerTable GetPointerTable(pCpu address)
		{
			return new PointerTable(this, address);
		}
	}

	/// <summary>A run of two-byte pointers.</summary>
	public class PointerTable
	{
		readonly Mapper _mapper;
		readonly pCpu _address;

		public PointerTable(Mapper mapper, pCpu address)
		{
			_mapper = mapper;
			_address = address;
		}

		public pCpu this[int index]
		{
			get { return _mapper.GetPointer(_address + 2 * index); }
			set { _mapper.SetPointer(_address + 2 * index, value); }
		}
	}
}

namespace Romulus.Nes.Mappers
{
	/// <summary>
	/// MMC1 with one 16 KB bank selected at $8000-$BFFF and the last bank fixed at $C000-$FFFF.
	/// </summary>
	public class Mmc1 : Mapper
	{
		const int HeaderSize = 0x10;
		const int BankSize = 0x4000;
		readonly int _bank;
		readonly int _lastBank;

		public Mmc1(byte[] rom, int bank, int bankCount) : base(rom)
		{
			_bank = bank;
			_lastBank = bankCount - 1;
		}

		public override pHRom ToOffset(pCpu address)
		{
			int a = address.Address;
			if (a < 0x8000) return new pHRom(-1);
			int bank = a < 0xC000 ? _bank : _lastBank;
			return new pHRom(HeaderSize + bank * BankSize + (a & (BankSize - 1)));
		}
	}
}
