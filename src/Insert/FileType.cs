using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MetTune.Insert
{
    /// <summary>
    /// Describes a type of file to be parsed and what type of sections it is
    /// supposed to consist of.
    /// </summary>
    internal class FileType
    {
        /// <summary>
        /// A file type describing the Metroid Music text file format.
        /// </summary>
        public static FileType MetroidMusicType;

        /// <summary>
        /// A private copy, so changes to the caller's list do not affect this type.
        /// </summary>
        private SectionType[] _sections;

        /// <summary>
        /// Depends on SectionType's static fields, which its own static constructor sets up before
        /// they are read.
        /// </summary>
        static FileType()
        {
            // Lists the section types a Metroid Music file may contain.
            MetroidMusicType = new FileType("Metroid Music", new SectionType[] {
                SectionType.ContextSection, SectionType.NoteLengthTableSection,
                SectionType.NoteTableSection, SectionType.SongSection,
                SectionType.TrackSection, SectionType.VolumeTableSection });
        }

        /// <summary>
        /// A null types list produces a file type with no sections, so every header in such a file
        /// is an unknown section.
        /// </summary>
        public FileType(string name, IList<SectionType> types)
        {
            this.Name = name;

            if (types == null)
            {
                // Gives an empty section list rather than a null one.
                _sections = new SectionType[0];
            }
            else
            {
                // Copies the entries so that later changes to the caller's list are not seen here.
                _sections = new SectionType[types.Count];
                for (int i = 0; i < types.Count; i++)
                {
                    // Copies each section type across in its original order.
                    _sections[i] = types[i];
                }
            }

            // Exposed read-only over the private array.
            Sections = new ReadOnlyCollection<SectionType>(_sections);
        }

        /// <summary>
        /// Gets an instance of an immutable list of section types supported by this file type.
        /// </summary>
        public IList<SectionType> Sections { get; private set; }

        /// <summary>
        /// The name of the file type.
        /// </summary>
        public string Name { get; private set; }
    }
}
