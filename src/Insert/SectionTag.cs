namespace MetTune.Insert
{
    /// <summary>
    /// Specifies a tag present in the section header.
    /// </summary>
    internal struct SectionTag
    {
        /// <summary>
        /// This overload leaves Line at 0.
        /// </summary>
        public SectionTag(string name, string value)
            : this()
        {
            // Name is stored exactly as written in the file.
            this.Name = name;
            // Value is stored untrimmed.
            this.Value = value;
        }

        /// <summary>
        /// Used by the parser, where line is the file line the tag was read from.
        /// </summary>
        public SectionTag(string name, string value, int line)
            : this()
        {
            this.Name = name;
            this.Value = value;
            // Unrecognized_tag errors are reported at this line.
            this.Line = line;
        }

        /// <summary>
        /// Grabs the name of the tag as it was specified in the file.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Grabs the value stored in the tag.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Gets the line number where this tag was found.
        /// </summary>
        public int Line { get; private set; }
    }
}
