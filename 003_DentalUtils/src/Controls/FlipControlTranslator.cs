namespace Dental.Utils.Controls
{
    /// <summary>
    /// Provides a string based on a simple key. Because models can be numerals, this class can translate them into strings.
    /// </summary>
    /// <param name="index">Input index to be translated into a string.</param>
    /// <returns>A string that takes the role of the numeral in UI.</returns>
    public delegate string FlipControlTranslator(int index);
}
