/*
 * Holds the data side of a dump request, together with named presets for it. A DumpSelection lists
 * per-song choices, each a SongDumpSelection with an index and five part flags, plus three table
 * flags; DumpSelectUI reads and writes it. DumpSelectionPresets builds fixed song lists,
 * ContextPresets builds SongContext values, and DumperPreset pairs one of each with an AllBanks
 * flag. The presets are static fields that reference other classes' static fields. C# runs each
 * class's static initializer before that class is first used, so the order across classes does not
 * matter.
 */
namespace MetTune {
    using System;
    using System.Collections.Generic;

    class DumpSelection {

        public DumpSelection() {
            this.Songs = new List<SongDumpSelection>();
        }

        /// <summary>
        /// Each given index becomes a SongDumpSelection with all five parts selected, and the table
        /// flags stay false. Passing null or no indices yields an empty song list.
        /// </summary>
        public DumpSelection(params int[] songs) : this() {
            if (songs != null) {
                for (int i = 0; i < songs.Length; i++)
                    this.Songs.Add(new SongDumpSelection(songs[i]));
            }
        }

        /// <summary>
        /// Only the list reference is fixed; entries can still be added, cleared or changed, as
        /// GetSelection does.
        /// </summary>
        public IList<SongDumpSelection> Songs { get; private set; }
        public bool NoteTable { get; set; }
        public bool NoteLengthTable { get; set; }
        public bool VolumeTable { get; set; }
    }

    class SongDumpSelection {

        public SongDumpSelection(int index) {
            this.Index = index;
            // Defaults to every part selected, so an index on its own means the whole song.
            this.Square1 = Square2 = Triangle = Noise = Properties = true;
        }

        public int Index { get; set; }

        public bool Square1 { get; set; }
        public bool Square2 { get; set; }
        public bool Triangle { get; set; }
        public bool Noise { get; set; }
        public bool Properties { get; set; }
    }

    /// <summary>
    /// Song lists given as indices into SongSelectUI.SongNames; none of them sets the three table
    /// flags.
    /// </summary>
    static class DumpSelectionPresets {
        internal static DumpSelection None = new DumpSelection();

        internal static DumpSelection BristarTheme = new DumpSelection(0xa);

        /// <summary>
        /// Indices 0xa, 4, 8, 9 and 0xb name Brinstar, Item room, Intro, Item get and Tourian in
        /// SongSelectUI.SongNames.
        /// </summary>
        internal static DumpSelection BristarAll = new DumpSelection(0xa, 0x4, 0x8, 0x9, 0xb);

        internal static DumpSelection NorfairTheme = new DumpSelection(2);

        internal static DumpSelection NorfairAll = new DumpSelection(2, 4, 8, 9, 0xb);

        internal static DumpSelection KraidTheme = new DumpSelection(3);

        /// <summary>
        /// Besides Kraid (3), this list also takes Ridley (5), along with the shared 4, 8, 9 and
        /// 0xb.
        /// </summary>
        internal static DumpSelection KraidAll = new DumpSelection(3, 4, 5, 8, 9, 0xb);

        internal static DumpSelection RidleyTheme = new DumpSelection(5);

        /// <summary>
        /// Mirrors KraidAll: Ridley (5) plus Kraid (3) and the shared 4, 8, 9 and 0xb.
        /// </summary>
        internal static DumpSelection RidleyAll = new DumpSelection(5, 3, 4, 8, 9, 0xb);

        internal static DumpSelection TourianTheme = new DumpSelection(0xb);

        internal static DumpSelection MotherBrain = new DumpSelection(0);

        /// <summary>
        /// Mother Brain (0) and Escape (1), followed by 4, 8, 9 and 0xb; TourianTheme on its own is
        /// just 0xb.
        /// </summary>
        internal static DumpSelection TourianAll = new DumpSelection(0, 1, 4, 8, 9, 0xb);

        internal static DumpSelection TitleTheme = new DumpSelection(7);

        /// <summary>
        /// Ending (6) and Title (7), plus the shared 4, 8, 9 and 0xb.
        /// </summary>
        internal static DumpSelection TitleAll = new DumpSelection(4, 6, 7, 8, 9, 0xb);

        /// <summary>
        /// These three single-song lists are paired in DumperPreset with AllBanks set.
        /// </summary>
        internal static DumpSelection IntroAllBanks = new DumpSelection(8);

        internal static DumpSelection ItemGetAllBanks = new DumpSelection(9);

        internal static DumpSelection ItemRoomAllBanks = new DumpSelection(4);
    }

    /// <summary>
    /// Static SongContext values that all share the same four table addresses and a SongIndex of
    /// -1, differing only in Bank, from 0 to 5. None and TitleBank are equal field by field, and
    /// instances of this class carry no state.
    /// </summary>
    class ContextPresets {
        public ContextPresets() {
        }

        internal static SongContext None = 
            new SongContext {
                Bank = 0,
                SongIndex = -1,
                VolumeTableAddress = 0xbcb0,
                SongTableAddress = 0xbd31,
                NoteTableAddress = 0xbe77,
                NoteLengthTableAddress = 0xbef7,
            };

        internal static SongContext TitleBank = 
            new SongContext {
                Bank = 0,
                SongIndex = -1,
                VolumeTableAddress = 0xbcb0,
                SongTableAddress = 0xbd31,
                NoteTableAddress = 0xbe77,
                NoteLengthTableAddress = 0xbef7,
            };

        internal static SongContext BristarBank = 
            new SongContext {
                Bank = 1,
                SongIndex = -1,
                NoteLengthTableAddress = 0xbef7,
                NoteTableAddress = 0xbe77,
                SongTableAddress = 0xbd31,
                VolumeTableAddress = 0xbcb0,
            };
        internal static SongContext NorfairBank =
            new SongContext {
                Bank = 2,
                SongIndex = -1,
                VolumeTableAddress = 0xbcb0,
                SongTableAddress = 0xbd31,
                NoteTableAddress = 0xbe77,
                NoteLengthTableAddress = 0xbef7,
            };

        internal static SongContext TourianBank = 
            new SongContext {
                Bank = 3,
                SongIndex = -1,
                VolumeTableAddress = 0xbcb0,
                SongTableAddress = 0xbd31,
                NoteTableAddress = 0xbe77,
                NoteLengthTableAddress = 0xbef7,
            };
        internal static SongContext KraidBank = 
            new SongContext {
                Bank = 4,
                SongIndex = -1,
                VolumeTableAddress = 0xbcb0,
                SongTableAddress = 0xbd31,
                NoteTableAddress = 0xbe77,
                NoteLengthTableAddress = 0xbef7,
            };
        internal static SongContext RidleyBank =
            new SongContext {
                Bank = 5,
                SongIndex = -1,
                VolumeTableAddress = 0xbcb0,
                SongTableAddress = 0xbd31,
                NoteTableAddress = 0xbe77,
                NoteLengthTableAddress = 0xbef7,
            };
    }

    /// <summary>
    /// Bundles a song context, a song selection and an AllBanks flag. The setters are private, so
    /// the object initializers below work only because they sit inside this class.
    /// </summary>
    class DumperPreset {
        public SongContext Context { get; private set; }

        public DumpSelection DumpSelection { get; private set; }

        public bool AllBanks { get; private set; }

        public DumperPreset() {
        }

        public static DumperPreset None = new DumperPreset {
            AllBanks = false,
            DumpSelection = DumpSelectionPresets.None,
            Context = ContextPresets.None,
        };

        public static DumperPreset BrinstarTheme = new DumperPreset { 
            AllBanks = false, DumpSelection = 
            DumpSelectionPresets.BristarTheme, 
            Context = ContextPresets.BristarBank
        };

        public static DumperPreset BrinstarAll = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.BristarAll, Context = ContextPresets.BristarBank };

        public static DumperPreset NorfairTheme = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.NorfairTheme, Context = ContextPresets.NorfairBank };
        
        public static DumperPreset NorfairAll = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.NorfairAll, Context = ContextPresets.NorfairBank };

        public static DumperPreset KraidTheme = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.KraidTheme, Context = ContextPresets.KraidBank };

        public static DumperPreset KraidAll = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.KraidAll, Context = ContextPresets.KraidBank };

        public static DumperPreset RidleyTheme = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.RidleyTheme, Context = ContextPresets.RidleyBank };

        public static DumperPreset RidleyAll = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.RidleyAll, Context = ContextPresets.RidleyBank };

        public static DumperPreset TourianTheme = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.TourianTheme, Context = ContextPresets.TourianBank };

        public static DumperPreset TourianAll = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.TourianAll, Context = ContextPresets.TourianBank };

        public static DumperPreset TitleTheme = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.TitleTheme, Context = ContextPresets.TitleBank };

        public static DumperPreset TitleAll = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.TitleAll, Context = ContextPresets.TitleBank };

        /// <summary>
        /// Pairs the Tourian bank context with the Mother Brain song list.
        /// </summary>
        public static DumperPreset MotherBrain = new DumperPreset { AllBanks = false, DumpSelection = DumpSelectionPresets.MotherBrain, Context = ContextPresets.TourianBank };

        /// <summary>
        /// These three presets are the only ones here that set AllBanks true, and each of them uses
        /// TitleBank as its context.
        /// </summary>
        public static DumperPreset IntroAllBanks = new DumperPreset { AllBanks = true, DumpSelection = DumpSelectionPresets.IntroAllBanks, Context = ContextPresets.TitleBank };

        public static DumperPreset ItemGetAllBanks = new DumperPreset { AllBanks = true, DumpSelection = DumpSelectionPresets.ItemGetAllBanks, Context = ContextPresets.TitleBank };

        public static DumperPreset ItemRoomAllBanks = new DumperPreset { AllBanks = true, DumpSelection = DumpSelectionPresets.ItemRoomAllBanks, Context = ContextPresets.TitleBank };
    }
}
