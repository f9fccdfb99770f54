using System.Collections.Generic;

namespace MetTune.Insert
{
    /// <summary>
    /// Specifies a section type supported by the file system, and what sort
    /// of tags and text are allowed to fall within it.
    /// </summary>
    internal sealed class SectionType
    {
        /// <summary>
        /// Specifies a type of file section pertaining to general file information.
        /// </summary>
        public static SectionType ContextSection;

        /// <summary>
        /// Specifies a file section defining a song in the striam.
        /// </summary>
        public static SectionType SongSection;

        /// <summary>
        /// Specifies a file section defining a track stream within a song.
        /// </summary>
        public static SectionType TrackSection;

        /// <summary>
        /// Specifies a lookup table for notes in a song.
        /// </summary>
        public static SectionType NoteTableSection;

        /// <summary>
        /// Specifies a lookup table for note lengths in a song.
        /// </summary>
        public static SectionType NoteLengthTableSection;

        /// <summary>
        /// Specifies a volume information table.
        /// </summary>
        public static SectionType VolumeTableSection;

        /// <summary>
        /// A list of the permitted tags found in this section.
        /// </summary>
        private List<PermittedTag> _permittedTags = new List<PermittedTag>();

        /// <summary>
        /// The section types are built once, before FileType's static constructor reads them.
        /// </summary>
        static SectionType()
        {
            // header data at beginning of file with some general info
            ContextSection = new SectionType("Context", new string[] {
                "Bank", "[SongTable]", "[VolumeTable]", "[NoteTable]", "[NoteLengthTable]" });

            // The tag string encodes its own rule: a bare name is required once, [Name] is
            // optional once, a trailing '*' allows any number and a trailing '+' requires one or
            // more.
            SongSection = new SectionType("Song", new string[] {
                "Song", "[NoteLengthTable]", "[TriangleLength]", "[Repeat]",
                "[Sq1VolumeTable]", "[Sq2VolumeTable]" });

            // Both Song and Track are required once here.
            TrackSection = new SectionType("Track", new string[] { 
                "Song", "Track", "[Address]", "[MaxSize]" });

            // A null tag list means no tags are permitted, so any tag in these sections is
            // reported as unrecognized.
            NoteTableSection = new SectionType("NoteTable", null);
            NoteLengthTableSection = new SectionType("NoteLengthTable", null);

            // Table is required, while Address and MaxSize are optional.
            VolumeTableSection = new SectionType("VolumeTable", new string[] { 
                "Table", "[Address]", "[MaxSize]" });
        }

        /// <summary>
        /// The list is private to each type, and a read-only view of it is exposed through
        /// PermittedTags.
        /// </summary>
        private SectionType(string sectionName, IList<string> permittedTags)
        {
            // The view stays valid as tags are added, because it wraps the same list.
            PermittedTags = _permittedTags.AsReadOnly();

            // This name is what a "<Name>" header must match, ignoring case.
            this.SectionName = sectionName;

            // A null list leaves the type with no permitted tags.
            if (permittedTags != null)
            {
                // Each entry is turned into a rule by parsing its markers.
                for (int i = 0; i < permittedTags.Count; i++)
                {
                    // The markers '*', '+' and '[...]' are stripped from the name here.
                    _permittedTags.Add(new PermittedTag(permittedTags[i]));
                }
            }
        }

        /// <summary>
        /// Grabs an immutable list of tags permitted to be found in the file section
        /// as specified by the section type.
        /// </summary>
        public IList<PermittedTag> PermittedTags { get; private set; }

        /// <summary>
        /// The name used to signify the section type in the file.
        /// </summary>
        public string SectionName { get; private set; }

        /// <summary>
        /// A structure specifying details about permitted tags in the source
        /// data. For example, a permitted tag may specify whether more than one of the
        /// tag may be specified in the section, and whether it is optional.
        /// </summary>
        public struct PermittedTag
        {
            /// <summary>
            /// A suffix is checked before brackets, so "[Name]*" keeps its brackets in the name.
            /// </summary>
            public PermittedTag(string tagID) : this()
            {
                // avoid a null reference exception
                tagID = tagID ?? string.Empty;

                // if it ends with star, can be multiple and is optional
                if (tagID.EndsWith("*"))
                {
                    // Zero or more tags are allowed.
                    Optional = true;
                    AllowMultiple = true;
                    // "Voice*" gives the name "Voice".
                    tagID = tagID.Substring(0, tagID.Length - 1);
                }
                // otherwise it ends in plus and can be multiple but is required
                else if (tagID.EndsWith("+"))
                {
                    // One or more tags are required.
                    Optional = false;
                    AllowMultiple = true;
                    // Only the trailing '+' is removed from the name.
                    tagID = tagID.Substring(0, tagID.Length - 1);
                }
                // it is surrounded by square brackets, meaning optional once
                else if(tagID.StartsWith("[") && tagID.EndsWith("]"))
                {
                    // Zero or one tag is allowed.
                    Optional = true;
                    AllowMultiple = false;
                    // "[Bank]" gives the name "Bank". A lone "[" also matches and makes Substring
                    // throw.
                    tagID = tagID.Substring(1, tagID.Length - 2);
                }
                // in all other cases, it can be found once and is required

                Name = tagID;
            }

            /// <summary>
            /// The name of the tag in the file.
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// Determines whether the tag must exist in the file at the time of parse.
            /// </summary>
            public bool Optional { get; private set; }

            /// <summary>
            /// Determines whether the tag can be specified more than once in the file when
            /// encountered.
            /// </summary>
            public bool AllowMultiple { get; private set; }
        }
    }
}
