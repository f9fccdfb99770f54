namespace MetTune.Insert
{
    /// <summary>
    /// Specifies the kinds of errors that may be encountered while parsing a file.
    /// </summary>
    internal enum FileParseErrorType
    {
        /// <summary>
        /// Raised for header-like lines with extra spaces or trailing text.
        /// </summary>
        Invalid_header,
        /// <summary>
        /// Raised for tag lines that come after content or before any header.
        /// </summary>
        Tag_not_at_top_of_section,
        /// <summary>
        /// Raised for a header whose name matches no section type.
        /// </summary>
        Unrecognized_section_type,
        /// <summary>
        /// Raised for text before the first header.
        /// </summary>
        Content_found_before_section_tag,
        /// <summary>
        /// Raised when a tag appears more than once but its rule allows only one.
        /// </summary>
        Multiple_tags_of_same_type,
        /// <summary>
        /// Raised when a required tag does not appear in the section.
        /// </summary>
        Required_tag_missing,
        /// <summary>
        /// Raised for a tag that no rule of its section matches.
        /// </summary>
        Unrecognized_tag,
        /// <summary>
        /// Raised for a section whose type is not known.
        /// </summary>
        Section_type_unknown
    }
}
