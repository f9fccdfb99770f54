namespace MetTune.Insert
{
    /// <summary>
    /// Contains information about an error encountered while parsing a file.
    /// </summary>
    internal class FileParseError
    {
        /// <summary>
        /// Creates a new instance of the <see cref="FileParseError"/> class.
        /// </summary>
        /// <param name="line">Specifies the line number where the error was found.</param>
        /// <param name="error">Specifies the type of error encountered at the location.</param>
        public FileParseError(int line, FileParseErrorType error)
        {
            // Details stays null for structural errors.
            Line = line;
            ErrorType = error;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="FileParseError"/> class.
        /// </summary>
        /// <param name="line">Specifies the line number where the error was found.</param>
        /// <param name="error">Specifies the type of error encountered at the location.</param>
        /// <param name="details">Supplies further information on the nature of the error.</param>
        public FileParseError(int line, FileParseErrorType error, string details)
        {
            // Details holds the tag name for errors raised by the tag rules.
            Line = line;
            ErrorType = error;
            // A null details value is stored as it is.
            Details = details;
        }

        /// <summary>
        /// Gets the line number where an error is found.
        /// </summary>
        public int Line { get; private set; }

        /// <summary>
        /// Gets what type of broad error was encountered.
        /// </summary>
        public FileParseErrorType ErrorType { get; private set; }

        /// <summary>
        /// Gets a textual description supplying more detail about the error.
        /// </summary>
        public string Details { get; private set; }
    }
}
