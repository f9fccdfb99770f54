namespace MetTune.Insert
{
	/// <summary>
	/// Problems the file parser can report while reading an insert file.
	/// </summary>
	public enum FileParseErrorType
	{
		Content_found_before_section_tag,
		Invalid_header,
		Unrecognized_section_type,
		Unrecognized_tag,
		Tag_not_at_top_of_section,
		Section_type_unknown,
		Required_tag_missing,
		Multiple_tags_of_same_type,
	}
}
