/*
 * Expands $$name$$ placeholders using a macro table that XmlSerializer fills from a ResourceMacros
 * document. The Macros setter indexes entries by lower-cased Target. Unroll looks each placeholder
 * up there and prefers a translation whose Language matches the requested one over the macro's
 * default Value. ResourceMacro and ResourceMacroTranslation are XML-mapped records whose Value
 * setters store an empty string for any text containing $$.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.Utils.Core
{
    [XmlRoot("ResourceMacros")]
    public class ResourceMacros
    {
        [XmlIgnore]
        public const string Token = "$$";

        public string? Unroll(string? s, string? lang)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            // After each replacement the search restarts at the beginning of the rewritten string.
            // Example: "Hi $$User$$!" with macro User→"Bob" becomes "Hi Bob!", after which no
            // token remains and the loop ends.
            for (int i = s.IndexOf(Token, StringComparison.Ordinal); i != -1;
                 i = s.IndexOf(Token, StringComparison.Ordinal))
            {
                // A token at the very end leaves no room for a name, so the string is returned as
                // it stands, keeping expansions already made.
                if (i + 2 >= s.Length)
                    return s;
                int j = s.IndexOf(Token, i + 2, StringComparison.Ordinal);
                if (j == -1)
                    return s;
                string macroName = s.Substring(i + 2, j - i - 2);
                string lowerCaseMacroName = macroName.ToLowerInvariant();

                // Names with no macro are not kept as placeholders: the bare name is written back
                // without its delimiters, so "$$foo$$" becomes "foo".
                if (_macros.ContainsKey(lowerCaseMacroName))
                {
                    ResourceMacro macro = _macros[lowerCaseMacroName];
                    macroName = macro.Value;

                    if (macro.Translations != null)
                    {
                        // Matching ignores case, and when several translations match, the last one
                        // wins. A null lang matches only a translation whose Language is null.
                        foreach (ResourceMacroTranslation trans in macro.Translations)
                        {
                            if (string.Equals(trans.Language, lang, StringComparison.OrdinalIgnoreCase))
                            {
                                macroName = trans.Value;
                            }
                        }
                    }
                }

                s = s.Substring(0, i) + macroName + s.Substring(j + 2);
            }

            return s;
        }

        [XmlArray("Macros")]
        [XmlArrayItem(ElementName = "ResourceMacro", Type = typeof(ResourceMacro))]
        public ResourceMacro[]? Macros
        {
            get => _macros.Values.ToArray();

            set
            {
                // Later entries whose Target differs only in case replace earlier ones, and
                // assigning null leaves the table empty.
                _macros.Clear();

                if (value == null)
                    return;

                foreach (ResourceMacro macro in value)
                {
                    string targetLowerCase = macro.Target.ToLowerInvariant();

                    if (_macros.ContainsKey(targetLowerCase))
                    {
                        _macros[targetLowerCase] = macro;
                    }
                    else
                    {
                        _macros.Add(targetLowerCase, macro);
                    }
                }
            }
        }

        [XmlIgnore]
        private readonly Dictionary<string, ResourceMacro> _macros = new();
    }

    public class ResourceMacro
    {
        [XmlIgnore]
        private string _target = null!;

        [XmlIgnore]
        private string _value = null!;

        [XmlElement("Target", typeof(string))]
        public string Target
        {
            get => _target;
            set => _target = value;
        }

        [XmlElement("Value", typeof(string))]
        public string Value
        {
            get => _value;
            set => _value = value.IndexOf("$$", StringComparison.Ordinal) == -1 ? value : string.Empty;
        }

        [XmlArray("Translations", IsNullable = true)]
        [XmlArrayItem("ResourceMacroTranslation", typeof(ResourceMacroTranslation))]
        public ResourceMacroTranslation[] Translations { get; set; } = Array.Empty<ResourceMacroTranslation>();
    }

    public class ResourceMacroTranslation
    {
        [XmlIgnore]
        private string _language = null!;

        [XmlIgnore]
        private string _value = null!;

        [XmlElement("Language", typeof(string))]
        public string Language
        {
            get => _language;
            set => _language = value;
        }

        [XmlElement("Value", typeof(string))]
        public string Value
        {
            get => _value;
            set => _value = value.IndexOf("$$", StringComparison.Ordinal) == -1 ? value : string.Empty;
        }
    }
}
