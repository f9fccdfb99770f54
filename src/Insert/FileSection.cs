using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MetTune.Insert
{
    /// <summary>
    /// Gets a fragment of a file containing tags and informational text. The structure
    /// and type of content found here may be determined by the <see cref="SectionType"/>
    /// </summary>
    internal class FileSection
    {
        /// <summary>
        /// Creates a new instance of the <see cref="FileSection"/> struct.
        /// </summary>
        /// <param name="section">Specifies the general data used in the section.</param>
        /// <param name="tags">The section tags that were found in the file.</param>
        /// <param name="content">The file content that accompanied the tags in the section body.</param>
        public FileSection(SectionType section, IList<SectionTag> tags, IList<string> content)
        {
            // This overload leaves Line at 0. The parser uses the overload that takes a line
            // number.
            this.SectionType = section;
            // The tag and content lists are wrapped, not copied, so later changes to them would
            // show through these properties.
            Tags = new ReadOnlyCollection<SectionTag>(tags);
            Content = new ReadOnlyCollection<string>(content);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="FileSection"/> struct from a parse
        /// operation.
        /// </summary>
        /// <param name="section">Specifies the general data used in the section.</param>
        /// <param name="tags">The section tags that were found in the file.</param>
        /// <param name="content">The file content that accompanied the tags in the section body.</param>
        /// <param name="line">The line number where the section was found.</param>
        public FileSection(SectionType section, IList<SectionTag> tags, IList<string> content, int line)
        {
            // Used by the parser, where line is the line number of the section header.
            SectionType = section;
            Tags = new ReadOnlyCollection<SectionTag>(tags);
            Content = new ReadOnlyCollection<string>(content);
            // VerifySectionTags reports missing and duplicate tag errors at this line.
            Line = line;
        }

        /// <summary>
        /// Grabs the general type of section. This specifies how the section is to be
        /// used, the tags permitted in the section, and other general information.
        /// </summary>
        public SectionType SectionType { get; private set; }

        /// <summary>
        /// The tags found in the section found at the beginning.
        /// </summary>
        public IList<SectionTag> Tags { get; private set; }

        /// <summary>
        /// The lines of content following the tags in the section.
        /// </summary>
        public IList<string> Content { get; private set; }

        /// <summary>
        /// The line number were the section was found.
        /// </summary>
        public int Line { get; private set; }
    }
}
