namespace MetTune.Insert
{
    /// <summary>
    /// Contains information about a specific section of the file being
    /// parsed and how they should be interpreted.
    /// </summary>
    internal abstract class SectionParser
    {
    }
}
