/*
 * Converts between resx-style XML and flat name/value dictionaries, and builds the keys and
 * language codes used for external translations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Dental.Utils.WorkTypes.ExternalResources.Extensions;

internal static class ExternalTranslationExtension
{
	private static Dictionary<string, string> resourceHeaders;

	static ExternalTranslationExtension()
	{
		// Emitted as resheader elements ahead of the data entries in every document WriteResources
		// builds.
		resourceHeaders = new Dictionary<string, string>
		{
		    { "resmimetype", "text/microsoft-resx" },
		    { "version", "2.0" },
		    { "reader", "System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" },
		    { "writer", "System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" },
		};
	}

	public static string GetKey(string category, string shortName)
	{
		// Example: ("Main Menu", "File.Open") joins to "Main Menu_File.Open", then becomes
		// "Main_Menu_File-Open".
		return string.Join('_', [category, shortName]).Replace(" ", "_").Replace("/", "_").Replace(".", "-");
	}

	public static string NormalizeLanguageKey(string languageKey)
	{
		// Matching ignores case: "EN" and "en-us" map to "en-US"; other codes are only lowercased,
		// e.g. "de-DE" to "de-de".
		var languageKeyLower = languageKey.ToLower();

        switch (languageKeyLower)
        {
            case "en-us":
                return "en-US";
            case "en":
                return "en-US";
            default:
                return languageKeyLower;
        }
    }

	public static Dictionary<string, string> ReadResources(this string content)
	{
		// Malformed XML throws here. Only direct data children of the root are read, so resheader
		// entries are ignored.
		var doc = XDocument.Parse(content);
		var result = new Dictionary<string, string>();
		var dataElements = doc?.Root?.Elements("data");
		if (dataElements == null)
		{
			return result;
		}

		foreach (var dataElement in dataElements)
		{
			var attribName = dataElement.Attribute("name")?.Value ?? string.Empty;
			// Takes the value child's text, or else the element's whole text, trimmed of spaces,
			// tabs and line breaks; a missing name gives the empty key, and a repeated name makes
			// Add throw.
			var attribValue = (dataElement.Element("value")?.Value ?? dataElement.Value).TrimStart([' ', '\t', '\r', '\n']).TrimEnd([' ', '\t', '\r', '\n']);

			result.Add(attribName, attribValue);
		}

		return result;
	}

	public static string WriteResources(this Dictionary<string, string> resources)
	{
		if(resources == null)
		{
			throw new ArgumentNullException(nameof(resources));
		}

		var doc = new XDocument();
		var root = new XElement("root");

		foreach (var kp in resourceHeaders)
		{
			root.Add(new XElement("resheader", 
				new XAttribute("name", kp.Key), 
				new XElement("value", kp.Value)));
		}

		foreach (var kp in resources)
		{
			root.Add(new XElement("data", 
				new XAttribute("name", kp.Key),
				new XAttribute(XName.Get("space", XNamespace.Xml.NamespaceName), "preserve"),
				new XElement("value", kp.Value)));
		}

		doc.Add(root);

		return doc.ToString();
	}
}
