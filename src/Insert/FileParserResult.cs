using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MetTune.Insert
{
    /// <summary>
    /// Contains information about the outcome of a file parse, including
    /// whether any errors were encountered.
    /// </summary>
    internal class FileParserResult
    {
        /// <summary>
        /// The lists are wrapped without copying. The parser that built them is discarded once it
        /// returns, so they no longer change.
        /// </summary>
        public FileParserResult(IList<FileSection> sections, IList<FileParseError> errors)
        {
            // Callers see read-only views of the sections.
            Sections = new ReadOnlyCollection<FileSection>(sections);
            // The error list is exposed as a read-only view as well.
            Errors = new ReadOnlyCollection<FileParseError>(errors);
        }

        /// <summary>
        /// Gets an instance of an immutable list of sections found within the file.
        /// </summary>
        public IList<FileSection> Sections { get; private set; }

        /// <summary>
        /// Gets a list of errors that informed the parser of improperly-formatted
        /// file structure.
        /// </summary>
        public IList<FileParseError> Errors { get; private set; }
    }
}
