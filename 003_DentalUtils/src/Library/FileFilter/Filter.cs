using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Dental.Utils.Core.IO;

namespace Dental.Utils.Library.FileFilter;

/// <summary>
/// One pattern rule from XML; both regexes are built lazily on first use, after deserialization has
/// set the pattern and ignoreCase.
/// </summary>
public class Filter
{
    public Filter()
    {
        // The flag is read when the Regex is first built, so changing IsIgnoreCase after a match
        // has no effect.
        _regex = new Lazy<Regex>(() => new Regex(_regexCondition, _isIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));
        _replacementRegex =
            new Lazy<Regex>(() => new Regex(_replacementRegexCondition, _isIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));
    }

    [XmlIgnore] private readonly Lazy<Regex> _regex;

    [XmlIgnore] private readonly Lazy<Regex> _replacementRegex;

    private string _regexCondition = String.Empty;

    [XmlAttribute("regex")]
    public string RegexCondition
    {
        get => _regexCondition;
        set => _regexCondition = value;
    }

    private string _replacementRegexCondition = String.Empty;

    [XmlAttribute("replacementRegex")]
    public string ReplacementRegexCondition
    {
        get => _replacementRegexCondition;
        set => _replacementRegexCondition = value;
    }

    private bool _isIgnoreCase = true;

    [XmlAttribute("ignoreCase")]
    public bool IsIgnoreCase
    {
        get => _isIgnoreCase;
        set => _isIgnoreCase = value;
    }

    private bool _unpackDirectly;

    [XmlAttribute("unpackDirectly")]
    public bool UnpackDirectly
    {
        get => _unpackDirectly;
        set => _unpackDirectly = value;
    }

    /// <summary>
    /// Used as the content type when the file itself reports none.
    /// </summary>
    private string _contentType = "not available";

    [XmlAttribute("contentType")]
    public string ContentType
    {
        get => _contentType;
        set => _contentType = value;
    }

    /// <summary>
    /// Defaults to true, so a filter counts toward project status unless the XML says otherwise.
    /// </summary>
    private bool _isRelevantForProjectStatus = true;

    [XmlAttribute("relevantForProjectStatus")]
    public bool IsRelevantForProjectStatus
    {
        get => _isRelevantForProjectStatus;
        set => _isRelevantForProjectStatus = value;
    }

    private bool _isRelevantForOrdering;

    [XmlAttribute("relevantForOrdering")]
    public bool IsRelevantForOrder
    {
        get => _isRelevantForOrdering;
        set => _isRelevantForOrdering = value;
    }

    private bool _createScreenshots;

    [XmlAttribute("createScreenshots")]
    public bool CreateScreenshots
    {
        get => _createScreenshots;
        set => _createScreenshots = value;
    }

    /// <summary>
    /// Checks whether a filter matches a given filename (typically used for archives).
    /// </summary>
    /// <param name="name"> File name that's being checked</param>
    /// <param name="matchesReplacement"> Should the filter use the regular expression or the replacement expression</param>
    /// <returns> Returns a boolean determining whether a filter matches a given filename</returns>
    public bool Matches(string name, bool matchesReplacement)
    {
        // An empty pattern never matches, which keeps an empty regex from matching every name.
        if (!matchesReplacement)
            return !string.IsNullOrEmpty(RegexCondition) && _regex.Value.IsMatch(name);

        return !string.IsNullOrEmpty(ReplacementRegexCondition) && _replacementRegex.Value.IsMatch(name);
    }

    /// <summary>
    /// Checks whether a filter matches with a given <see cref="LTSFile"/>.
    /// </summary>
    /// <param name="file"> This is the <see cref="LTSFile"/> that's being checked</param>
    /// <returns> Returns a boolean determining whether a filter matches a given <see cref="LTSFile"/></returns>
    public bool Matches(LTSFile file)
    {
        return Matches(file.Name, false);
    }

    /// <summary>
    ///  Checks whether a filter replacementRegex matches with a given file.
    /// </summary>
    /// <param name="file"> This is the file that's being checked</param>
    /// <returns> Returns a boolean determining whether a filter replacementRegex matches a given file</returns>
    public bool MatchesReplacement(LTSFile file)
    {
        return Matches(file.Name, true);
    }
}
