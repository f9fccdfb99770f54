using System.Linq;

namespace MetTune.Insert
{
    /// <summary>
    /// Extracts data from a file represented as a <see cref="FileSection"/> instance,
    /// with the knowledge that the section is a Metroid Music section.
    /// </summary>
    internal class MusicFileParser
    {
    }
}
