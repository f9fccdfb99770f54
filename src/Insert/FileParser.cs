using System;
using System.Collections.Generic;
using System.IO;
using Romulus;

namespace MetTune.Insert
{
    /// <summary>
    /// Parses a sectioned text file in one pass: a "&lt;Name&gt;" header opens a section, "[Name:
    /// value]" lines directly under it are tags, and every other line is content. Each instance is
    /// used for one parse only, through ParseFile.
    /// </summary>
    internal class FileParser
    {
        /// <summary>
        /// Header is a well-formed section header, InvalidHeader is a line that tried to be a
        /// header but is malformed, and NotHeader is any other line.
        /// </summary>
        private enum SectionHeaderResult
        {
            Header,
            InvalidHeader,
            NotHeader
        }

        /// <summary>
        /// Gets an instance of an immutable list of sections found within the file.
        /// </summary>
        private List<FileSection> sections = new List<FileSection>();

        /// <summary>
        /// Gets a list of errors that informed the parser of improperly-formatted
        /// file structure.
        /// </summary>
        private List<FileParseError> errors = new List<FileParseError>();

        /// <summary>
        /// Supplies the section types this file may contain. TryGetSectionType resolves section
        /// names against it.
        /// </summary>
        private FileType _fileType;

        /// <summary>
        /// Gets a <see cref="System.IO.TextReader"/> instance representing the
        /// file data provided at construction.
        /// </summary>
        private TextReader file;

        /// <summary>
        /// Gets the line number for the line currently being parsed.
        /// </summary>
        private int lineNumber;

        #region Current Section

        /// <summary>
        /// Name of the current section being parsed. This does not denote the section
        /// type, but name tag.
        /// </summary>
        private string currentSectionName;

        /// <summary>
        /// The line number where this section began.
        /// </summary>
        private int currentSectionLine;

        /// <summary>
        /// While parsing a section, this local list is used to hold tags until the
        /// start of the next section is found.
        /// </summary>
        private List<SectionTag> currentSectionTags;

        /// <summary>
        /// While parsing a section, this local list is used to hold section content
        /// lines until the start of the next section is found.
        /// </summary>
        private List<string> currentSectionContent;

        #endregion Current Section

        /// <summary>
        /// Gets whether no section header has been encountered yet.
        /// </summary>
        private bool NoSectionOpenYet { get { return currentSectionName == null; } }

        /// <summary>
        /// Gets whether we may accept tags in the current section, which is only possible
        /// if we are at the first line in a section.
        /// </summary>
        private bool canAcceptTags;

        /// <summary>
        /// Gets whether the file parser found errors in the file.
        /// </summary>
        private bool HasErrors {
            // Parsing and verification stop as soon as the first error is recorded, so the first
            // error usually halts further checks.
            get { return errors.Count > 0; }
        }

        /// <summary>
        /// Constructor is private to force usage of static methods.
        /// </summary>
        /// <param name="file">The <see cref="System.IO.TextReader"/> instance to begin
        /// reading.</param>
        /// <param name="fileType">Specifies the kind of file the reader instance is reading.</param>
        private FileParser(TextReader file, FileType fileType)
        {
            // The reader is not disposed here; the caller keeps ownership of it.
            this.file = file;
            this._fileType = fileType;
        }

        /// <summary>
        /// Structure is parsed first, then tags are verified. Verification runs only when parsing
        /// produced no errors, so the result holds either structural errors or tag errors, never
        /// both.
        /// </summary>
        public static FileParserResult ParseFile(TextReader file, FileType fileType)
        {
            FileParser fp = new FileParser(file, fileType);
            fp.PerformParse();
            fp.VerifyFile();
            // The sections and errors are returned even when errors exist, so callers should check
            // Errors before they rely on Sections.
            return new FileParserResult(fp.sections, fp.errors);
        }

        /// <summary>
        /// Reads line by line until the end of the stream or the first error. Header detection runs
        /// before tag detection, so a line is checked as a header, then as a tag, and only then
        /// taken as content.
        /// </summary>
        private void PerformParse()
        {
            SectionHeaderResult headerResult;
            string sectionName;
            string line;
            // HasErrors is checked after a line is read, so lineNumber already points at the line
            // that follows the failing one. AddError has already recorded the failing line's
            // number, so that number is correct.
            while ((line = GetNextLine()) != null && !HasErrors)
            {
                // see if we have a valid section header
                headerResult = IsSectionHeader(line, out sectionName);

                // A valid header saves the previous section before it opens the new one.
                if (headerResult == SectionHeaderResult.Header)
                {
                    // a valid section header was found so begin a new section
                    BeginNewSection(sectionName);
                }
                else if (headerResult == SectionHeaderResult.NotHeader)
                {
                    // the line is not a header
                    // might be a tag so check that first
                    SectionTag tag;
                    // A tag-shaped line that appears before any header still goes to
                    // AddSectionTag. There canAcceptTags is false, so it is reported as
                    // Tag_not_at_top_of_section.
                    bool isTag = IsSectionTag(line, out tag);

                    if (isTag)
                    {
                        // it is a section tag
                        AddSectionTag(tag);
                    }
                    else
                    {
                        // it is content, so just add the line to the local content list
                        // which will be added to the section when the next section header
                        // is found, or the end of stream is reached.
                        AddContentLine(line);
                    }
                }
                else if (headerResult == SectionHeaderResult.InvalidHeader)
                {
                    // Recording this error ends the read loop on the next iteration.
                    AddError(FileParseErrorType.Invalid_header);
                }
            }

            // save the last section
            if(!HasErrors && currentSectionContent != null)
                SaveCurrentSection();
        }

        /// <summary>
        /// Reads the next line from the <see cref="System.IO.TextReader"/>
        /// instance.
        /// </summary>
        /// <returns>The next line from the reader, or null when the end of the file is
        /// reached.</returns>
        private string GetNextLine()
        {
            // The count rises even at end of stream. The first line read is numbered 1.
            string line = file.ReadLine();
            lineNumber++;
            return line;
        }

        /// <summary>
        /// A tag is accepted only while no real content line has been seen in the current section.
        /// Blank lines and comment lines between tags keep canAcceptTags true.
        /// </summary>
        private void AddSectionTag(SectionTag tag)
        {
            if (canAcceptTags)
            {
                // if we haven't reached a line with content in it yet,
                // we are free to add this tag
                currentSectionTags.Add(tag);
            }
            else
            {
                // we aren't at the first line, so we can't accept this tag
                AddError(FileParseErrorType.Tag_not_at_top_of_section);
            }
        }

        /// <summary>
        /// Determines whether the given string is a valid section tag. If so, the tag
        /// value in the parameter will be filled with information.
        /// </summary>
        /// <param name="line">The line of text to analyze.</param>
        /// <param name="tag">Struct will be filled if the string is a section tag.</param>
        /// <returns>Returns whether the <see cref="string"/> is a valid section tag.</returns>
        private bool IsSectionTag(string line, out SectionTag tag)
        {
            // Every path that returns false leaves tag at its default value.
            tag = default(SectionTag);
            StringSection s = line;

            // first eliminate any leading whitespace (not section tags)
            s = s.TrimLeft();

            // must have content
            if (s.Length == 0)
                return false;

            // and must begin with bracket
            if (s[0] != '[')
                return false;

            // grab the rest of the text after bracket
            s = s.Substring(1);

            // grab an identifier for tag name
            StringSection identifier = GrabIdentifier(ref s);

            // must find a colon after id
            if (s.Length == 0 || s[0] != ':')
                return false;
            else
                s = s.Substring(1);

            // eliminate leading space after colon
            s = s.TrimLeft();

            // must a find a close bracket after colon
            if (s.Length == 0)
                return false;

            // The value runs up to the first ']', so a value cannot contain ']'. With "[Bank: 3]"
            // the value is "3". Trailing spaces inside the brackets are kept.
            int closeBracket = s.IndexOf(']');
            if (closeBracket < 0)
                return false;

            // capture the text between the two brackets as the tag value
            StringSection value = s.Substring(0, closeBracket);

            // the rest of the line should be empty (except possibly comment)
            s = s.Substring(closeBracket + 1);
            // Any text after ']' other than whitespace or a "//" comment makes the line not a tag.
            // It is then added as content, or reported as content before a section.
            if (!IsCommentOrEmpty(s))
                return false;

            // GrabIdentifier returns null when no identifier follows '['. ToString on that
            // StringSection decides what Name ends up holding.
            tag = new SectionTag(identifier.ToString(), value.ToString(), lineNumber);
            return true;
        }

        /// <summary>
        /// Determines whether the <see cref="string"/> is commented out or empty, which
        /// is useful for ignoring these cases.
        /// </summary>
        /// <param name="text">The text to analyze.</param>
        /// <returns>True when the <see cref="string"/> is empty or comments out the line.</returns>
        private static bool IsCommentOrEmpty(StringSection text)
        {
            // trim all whitespace
            text = text.TrimLeft();

            // an empty line counts as an empty comment
            if (text.Length == 0)
                return true;

            // A single non-space character cannot be "//", so it is neither empty nor a comment.
            if (text.Length < 2)
                return false;

            // it must start with double slash to count as a comment
            return text[0] == '/' &&
                text[1] == '/';
        }

        /// <summary>
        /// The first header has nothing to save. Every later header saves the section that came
        /// before it.
        /// </summary>
        private void BeginNewSection(string sectionName)
        {
            if (!NoSectionOpenYet)
                SaveCurrentSection();

            currentSectionName = sectionName;
            currentSectionTags = new List<SectionTag>();
            currentSectionContent = new List<string>();
            // The section's line number is the line of its header, and tag-rule errors are
            // reported against that line.
            currentSectionLine = lineNumber;

            // we have just started a new section. this is the first line in the section
            // so the first line may accept tags until content is found.
            canAcceptTags = true;
        }

        /// <summary>
        /// Saves the data in the current section stored locally during parsing to
        /// the section list of the struct.
        /// </summary>
        private void SaveCurrentSection()
        {
            // atempt to get the section type using the name in the current section
            SectionType type = TryGetSectionType(currentSectionName);

            // if the section name wasn't recognized, we have an error
            if (type == null)
            {
                // An unknown section name stops the parse through HasErrors. The section is
                // dropped and its buffers are not cleared.
                AddError(FileParseErrorType.Unrecognized_section_type);
                return;
            }

            // The lists are handed over to the FileSection, which wraps them rather than copying
            // them. That is why new lists are made for each section instead of clearing these
            // ones.
            sections.Add(new FileSection(type, currentSectionTags, currentSectionContent, currentSectionLine));

            // Clearing the content buffer keeps PerformParse from saving the same section a second
            // time at end of stream.
            currentSectionTags = null;
            currentSectionContent = null;
        }

        /// <summary>
        /// Given the line of text found in a section, adds the text to the
        /// section content and disallows any more tags.
        /// </summary>
        /// <param name="line">The line of content found.</param>
        private void AddContentLine(string line)
        {
            // becoming a content line makes the first line check false        
            if (canAcceptTags)
                canAcceptTags = IsCommentOrEmpty(line);

            // Before the first header, only blank lines and "//" comments are allowed. Any other
            // text is an error.
            if (NoSectionOpenYet)
            {
                StringSection s = line;
                s = s.TrimLeft();

                // there may be whitespace and empty lines before the first section header
                if (s.Length == 0)
                    return;

                // and comments
                if (s.Length >= 2 && s[0] == '/' && s[1] == '/')
                    return;

                // This also catches header-like text that failed to parse as a header but was
                // taken as content.
                AddError(FileParseErrorType.Content_found_before_section_tag);
                return;
            }

            // Content lines are stored untrimmed, including blank lines and comment lines inside
            // the section.
            currentSectionContent.Add(line);
        }

        /// <summary>
        /// Uses the current line number, so it is valid only while a line is being processed.
        /// </summary>
        private void AddError(FileParseErrorType error)
        {
            errors.Add(new FileParseError(lineNumber, error));
        }

        /// <summary>
        /// Used during verification, when lineNumber no longer points at the section being checked.
        /// </summary>
        private void AddError(FileParseErrorType error, int lineNum)
        {
            errors.Add(new FileParseError(lineNum, error));
        }

        private void AddError(FileParseErrorType error, int lineNum, string details)
        {
            errors.Add(new FileParseError(lineNum, error, details));
        }

        /// <summary>
        /// After file structure has been parsed, this performs verification on section tags.
        /// </summary>
        private void VerifyFile()
        {
            // Verification is skipped when parsing already failed, because the section list may be
            // incomplete.
            if (errors.Count == 0)
            {
                // run through each parsed section and verify tags
                for (int i = 0; i < sections.Count; i++)
                {
                    // Every section is checked even after errors are found, so all tag errors are
                    // reported together.
                    VerifySectionTags(sections[i]);
                }
            }
        }

        /// <summary>
        /// Given a parsed section, verifies that the section contents are using
        /// valid tags.
        /// </summary>
        /// <param name="section">The section to verify.</param>
        private void VerifySectionTags(FileSection section)
        {
            // Each permitted tag rule is checked against every tag found, and a tag that matches
            // no rule is reported as unrecognized.
            SectionType type = section.SectionType;

            // our map of all tags encountered, set for each tag that matches a permitted tag
            var encounteredAll = new System.Collections.BitArray(section.Tags.Count);

            // run through each rule about the section type and make sure the file section adheres
            for (int j = 0; j < type.PermittedTags.Count; j++)
            {
                // these are the permitted tags for the section
                SectionType.PermittedTag tagRule = type.PermittedTags[j];
                // Names are compared case-insensitively, so "bank" matches the rule "Bank".
                string sectionTag = tagRule.Name;

                // Counts how many tags match this rule, so duplicate and missing tags can both be
                // detected.
                int found = 0;

                // run through all the tags actually found
                for (int k = 0; k < section.Tags.Count; k++)
                {
                    // matches the section type tag name
                    SectionTag tag = section.Tags[k];
                    // If two rules shared a name, one tag would count toward both of them.
                    if (tag.Name.Equals(sectionTag, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // With two "Song" tags under a rule that allows one, found is 2 and one
                        // error is reported.
                        found++;
                        // Marks the tag as matched by some rule, so that the last loop reports
                        // only the tags no rule matched.
                        encounteredAll[k] = true; // tag at index recognized
                    }
                }

                // we found more than one tag and this section type doesn't allow multiple
                if (found > 1 && !tagRule.AllowMultiple)
                    AddError(FileParseErrorType.Multiple_tags_of_same_type, section.Line, tagRule.Name);

                // we didn't find any tags of this type, which wasn't optional
                if (found == 0 && !tagRule.Optional)
                    AddError(FileParseErrorType.Required_tag_missing, section.Line, tagRule.Name);
            }

            // check to see if we encountered any tags that we didn't actually recognize
            for (int i = 0; i < section.Tags.Count; i++)
            {
                // Unmatched tags are reported at the tag's own line rather than the section's
                // line.
                if (!encounteredAll[i])
                {
                    // The error detail holds the tag name as it was written in the file.
                    AddError(FileParseErrorType.Unrecognized_tag, section.Tags[i].Line, section.Tags[i].Name);
                }
            }
        }

        /// <summary>
        /// Locates a section type matching the given section type
        /// </summary>
        /// <param name="sectionName">The name tag found in the file</param>
        /// <returns></returns>
        private SectionType TryGetSectionType(string sectionName)
        {
            // Search is linear and case-insensitive, and the first section type whose name matches
            // wins.
            for (int i = 0; i < _fileType.Sections.Count; i++)
            {
                // Returns null when the name is unknown, and SaveCurrentSection treats that as an
                // error.
                if (_fileType.Sections[i].SectionName.Equals(sectionName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // we found the section type this section name tag refers to
                    return _fileType.Sections[i];
                }
            }
            // Nothing matched. A null section name from a malformed header would also end up here.
            return null;
        }

        #region Static Utility Methods

        /// <summary>
        /// Returns whether the provided text is a section header, as well as whether
        /// any errors were encountered in attempting to parse it as such.
        /// </summary>
        /// <param name="line">The text line to analyze</param>
        /// <param name="name">The name of the header if it is one</param>
        /// <returns></returns>
        private static SectionHeaderResult IsSectionHeader(string line, out string name)
        {
            // pre-initialize the name output
            name = null;

            // create a StringSection instance of the text to go through it and
            // break off characters as needed, as a way to move along through the logic
            StringSection s = line;

            // flag for whether we're finding a non-conventionally formatted
            // thing that tried to be a section header
            bool nonConvention = false;

            // clear out any whitespace at the beginning of the line if we have any
            s = s.TrimLeft();

            // an empty line isn't a header
            if (s.Length == 0 || s[0] != '<')
                return SectionHeaderResult.NotHeader;
            else
                s = s.Substring(1);

            // if all the whitespace wasn't trimmed, 
            // then the header is not in conventional format
            if (s.Length != s.TrimLeft().Length)
            {
                // Spaces inside the brackets, as in "< Song>", still count as a header attempt but
                // make it invalid.
                nonConvention = true;
                // Trimming lets the identifier still be read so that the closing '>' can be
                // checked.
                s = s.TrimLeft();
            }

            // GrabIdentifier may return null when no identifier follows '<'. The closing '>' check
            // below still applies.
            name = GrabIdentifier(ref s).ToString();

            // see if the name has any whitespace padding it out
            if (s.Length != s.TrimLeft().Length)
            {
                // Spaces before '>', as in "<Song >", also make the header invalid.
                nonConvention = true;
                // The spaces are removed so that the '>' check below can find the closing bracket.
                s = s.TrimLeft();
            }

            // a closing brace must come after reading the identifier
            if (s.Length == 0 || s[0] != '>')
                return SectionHeaderResult.NotHeader;
            else
                s = s.Substring(1);

            // we got this far, and had to trim whitespace, so the
            // text was a section header, but not conventional
            if (nonConvention)
                return SectionHeaderResult.InvalidHeader;

            // what remains should be all that is immediately after, 
            // a comment or empty space
            if (IsCommentOrEmpty(s))
                return SectionHeaderResult.Header;

            // something is trialing text at the end of the line
            return SectionHeaderResult.InvalidHeader;
        }

        /// <summary>
        /// From the text, takes the first identifiers. If the text does not start with an
        /// identifier, returns null. Otherwise, it consumes the text in the parameter, 
        /// leaving it in the position after the found identifier. 
        /// </summary>
        /// <param name="s">The text to analyze.</param>
        /// <returns>A text identifier, if text started off as one; otherwise null.</returns>
        private static StringSection GrabIdentifier(ref StringSection s)
        {
            // we need to have content, or else we don't have an identifier
            if (s.Length == 0)
                return (string)null;

            // if the first character is a letter or underscore, it is an identifier
            char c = s[0];
            // An identifier starts with a letter or an underscore, and later characters may also
            // be digits. char.IsLetter accepts non-ASCII letters too.
            if (char.IsLetter(c) || c == '_')
            {
                // we've got an identifier. keep grabbing any characters that are
                // a valid identifier character
                int i = 1;
                // Scans forward until the first character that cannot be part of an identifier.
                while (i < s.Length)
                {
                    // Examines the next character to see whether the identifier continues.
                    c = s[i];
                    // Letters, digits and underscores extend the identifier.
                    if (char.IsLetter(c) ||
                        char.IsDigit(c) ||
                        c == '_')
                    {
                        // The character belongs to the identifier, so the scan moves past it.
                        i++;
                    }
                    else
                    {
                        // we reached a character that isn't an identifier
                        StringSection returnVal = s.Substring(0, i);
                        // Leaves s at the first character after the identifier.
                        s = s.Substring(i);
                        // Returns only the identifier part of the text.
                        return returnVal;
                    }
                }

                // having reached here, we have a line whose entire length is an identifier
                string returnTextVal = s.ToString();
                // The whole text was an identifier, so s is left empty.
                s = s.Substring(s.Length);
                // Returns the whole text as the identifier.
                return returnTextVal;
            }
            else
            {
                // text did not start with an identifier
                return (string)null;
            }
        }

        #endregion Static Utility Methods
    }
}
