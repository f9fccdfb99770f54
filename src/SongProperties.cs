/*
 * Reads and writes one song's 13-byte entry in a song table without caching, so every property
 * access goes through the Mmc1 bank chosen by context.Bank. The entry starts at SongTableAddress +
 * 13 * SongIndex. Bytes 0 to 4 hold single-byte settings, and bytes 5 to 12 hold four two-byte
 * track pointers.
 */
namespace MetTune {
    using Romulus.Nes;
    using Romulus.Nes.Mappers;

    public class SongProperties {
        MetroidRom _rom;

        SongContext _context;
        pCpu _pSongEntry;
        Mmc1 _bank;

        public SongProperties(MetroidRom rom, SongContext context) {
            _rom = rom;
            _context = context;

            _bank = rom.Mappers[context.Bank];
            _pSongEntry = (pCpu)context.SongTableAddress;
            // For example, SongTableAddress 0xbd31 with SongIndex 2 puts the entry at 0xbd31 + 26
            // = 0xbd4b.
            _pSongEntry += 13 * context.SongIndex;
        }

        public SongContext Context { get { return _context; } }

        public Mmc1 Bank { get { return _bank; } }

        public byte NoteLengthRelativeOffset {
            get { return _bank[_pSongEntry]; }
            set { _bank[_pSongEntry] = value; }
        }

        public pCpu NoteLengthAddress {
            // Byte 0 is an offset into the note length table: an offset of 0x10 with the table at
            // 0xbef7 gives 0xbf07.
            get { return (pCpu)_context.NoteLengthTableAddress + NoteLengthRelativeOffset; }
        }

        public byte RepeatMusicByte {
            get { return _bank[_pSongEntry + 0x1]; }
            set { _bank[_pSongEntry + 0x1] = value; }
        }

        public bool RepeatMusic {
            // Any nonzero byte counts as repeating, even though SetRepeatMusic writes only 0xff or
            // 0.
            get { return RepeatMusicByte != 0; }
        }

        public void SetRepeatMusic(bool repeat) {
            RepeatMusicByte = repeat ? (byte)0xff : (byte)0;
        }

        public byte TriangleLengthCounter {
            get { return _bank[_pSongEntry + 0x2]; }
            set { _bank[_pSongEntry + 0x2] = value; }
        }

        public byte Square1VolumeControl {
            get { return _bank[_pSongEntry + 0x3]; }
            set { _bank[_pSongEntry + 0x3] = value; }
        }

        public byte Square2VolumeControl {
            get { return _bank[_pSongEntry + 0x4]; }
            set { _bank[_pSongEntry + 0x4] = value; }
        }

        public pCpu Sq1Track {
            // Each track pointer is two bytes wide, so the pointers sit at offsets 5, 7, 9 and 11
            // and the entry ends at byte 12.
            get { return _bank.GetPointer(_pSongEntry + 5); }
            set { _bank.SetPointer(_pSongEntry + 5, value); }
        }

        public pCpu Sq2Track {
            get { return _bank.GetPointer(_pSongEntry + 7); }
            set { _bank.SetPointer(_pSongEntry + 7, value); }
        }

        public pCpu TriangleTrack {
            get { return _bank.GetPointer(_pSongEntry + 9); }
            set { _bank.SetPointer(_pSongEntry + 9, value); }
        }

        public pCpu NoiseTrack {
            get { return _bank.GetPointer(_pSongEntry + 11); }
            set { _bank.SetPointer(_pSongEntry + 11, value); }
        }
    }
}
