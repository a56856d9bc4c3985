/*
 * Reads and writes profile strings of "name=value;" pairs that set the defaults of dental fields,
 * picks profile categories whose '#'-separated names fit an app mode, thickness, printer and name,
 * and merges two configurations through their JSON form. SplitProfileString turns a profile string
 * into a name-to-value map, ParseProfileString applies that map to fields, and
 * ComposeProfileString writes fields back in the same form. Filter uses ParseProfileName to split
 * each category name and choose categories in tiers. MergeConfigurations serializes both
 * configurations, lets MergeWTDObjects and MergeWTDTokens merge them recursively, and writes the
 * result back into the destination.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dental.Utils.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dental.Utils.WorkTypes.Json
{
    public static class ProfileUtils
    {
        #region Profile string handling
        /// <summary>
        /// Cuts each ';', CR or LF separated piece at its first '=' only, so a value may contain
        /// '='. For "a=1;x#b=2;c;d=e=f;g=" the map is {a: "1", b: "2", d: "e=f"}: "c" has no '='
        /// and is logged and skipped, "g=" has an empty value and is skipped, and Decorate shortens
        /// "x#b" to "b". Null or empty input gives an empty map.
        /// </summary>
        public static Dictionary<string, string> SplitProfileString(string profile)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            if (string.IsNullOrEmpty(profile))
            {
                return parameters;
            }

            var keyValues = profile.Split(new char[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in keyValues)
            {
                string[] keyValue = item.Split("=", 2, System.StringSplitOptions.None);
                if (keyValue.Length != 2)
                {
                    RunningLog.Instance.WriteLine("Invalid Parameter: {0}", item);
                    continue;
                }

                var key = keyValue[0];
                var value = keyValue[1];

                // Protecting from empty strings:
                if (string.IsNullOrEmpty(value))
                {
                    continue;
                }

                // Because of Decorate, "cad#Speed" and "Speed" go to the same key through
                // AddOrReplace.
                parameters.AddOrReplace(ProfileUtils.Decorate(key), value);
            }
            return parameters;
        }

        /// <summary>
        /// Each optional dictionary gets the current defaults of fields of its type before any
        /// profile value is written, so the caller keeps the values in place before the profile; a
        /// boolean field with no default is recorded as false. If the profile yields no pairs,
        /// neither the dictionaries nor the fields are touched.
        /// </summary>
        public static void ParseProfileString(string profile,
            ICollection<DentalFieldBase> pars,
            Dictionary<DentalBooleanField, bool> savedValues0 = null,
            Dictionary<DentalNumericField, double?> savedValues1 = null,
            Dictionary<DentalNumericEnumerativeField, int?> savedValues2 = null,
            Dictionary<DentalTextField, string> savedValues3 = null)
        {
            Dictionary<string, string> parameters = SplitProfileString(profile);
            if (!parameters.Any())
            {
                return;
            }

            foreach (DentalFieldBase field in pars)
            {
                DentalBooleanField field0 = field as DentalBooleanField;
                DentalNumericField field1 = field as DentalNumericField;
                DentalNumericEnumerativeField field2 = field as DentalNumericEnumerativeField;
                DentalTextField field3 = field as DentalTextField;
                if (field0 != null)
                {
                    if (savedValues0 != null)
                    {
                        savedValues0.AddOrReplace(field0, field0.DefaultValue ?? false);
                    }
                }
                else if (field1 != null)
                {
                    if (savedValues1 != null)
                    {
                        savedValues1.AddOrReplace(field1, field1.DefaultValue);
                    }
                }
                else if (field2 != null)
                {
                    if (savedValues2 != null)
                    {
                        savedValues2.AddOrReplace(field2, field2.DefaultValue);
                    }
                }
                else if (field3 != null && savedValues3 != null)
                {
                    savedValues3.AddOrReplace(field3, field3.DefaultValue);
                }
            }

            // Each pair goes to the first field whose ShortName equals the name ignoring case; a
            // name with no field matches no case and is ignored. A value is written only when it
            // parses or matches and differs from the current default.
            foreach (var kvp in parameters)
            {
                string name = kvp.Key, value = kvp.Value;
                DentalFieldBase field0 = pars.FirstOrDefault(o => string.Equals(o.ShortName, name, StringComparison.OrdinalIgnoreCase));
                switch (field0)
                {
                    case DentalBooleanField field:
                        bool? booleanValue = Conversions.AsBool(value);
                        if (booleanValue is { } bValue && field.DefaultValue != bValue) field.DefaultValue = booleanValue;
                        break;
                    case DentalNumericField field:
                        double? doubleValue = Conversions.AsDouble(value);
                        if (doubleValue is { } dValue && field.DefaultValue != dValue) field.DefaultValue = doubleValue;
                        break;
                    case DentalNumericEnumerativeField field:
                        // The value must equal an option's Value as text, ignoring case; otherwise
                        // the field is left as it was.
                        if (field.AllOptions.FirstOrDefault(o => string.Equals(o.Value.ToString(), value, StringComparison.OrdinalIgnoreCase)) is not { } option) break;
                        if (field.DefaultValue != option.Value)
                        {
                            field.DefaultValue = option.Value;
                        }
                        break;
                    case DentalTextField field:
                        // The choice's own ShortName is stored, so a value "FINE" matching the
                        // choice "Fine" stores "Fine".
                        if (field.AllChoices.FirstOrDefault(o => string.Equals(o.ShortName, value, StringComparison.OrdinalIgnoreCase)) is not { } choice) break;
                        if (field.DefaultValue != choice.ShortName)
                        {
                            field.DefaultValue = choice.ShortName;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes "ShortName=TextValue;" for fields with overrides, for the field named
        /// ModelThickness in any case, or for every field when all is true, in the form
        /// SplitProfileString reads. A field with an empty TextValue is written as "Name=;", which
        /// SplitProfileString drops.
        /// </summary>
        public static string ComposeProfileString(ICollection<DentalFieldBase> pars, bool all = false)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var par in pars)
            {
                bool isModelThickness = string.Equals(par.ShortName, "ModelThickness", StringComparison.OrdinalIgnoreCase);
                if (par.HasOverrides || isModelThickness || all)
                {
                    sb.Append(par.ShortName);
                    sb.Append('=');
                    sb.Append(par.TextValue);
                    sb.Append(';');
                }
            }

            return sb.ToString();
        }

        public static string ComposeProfileString(ICollection<IDentalField> pars)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var par in pars)
            {
                sb.Append(par.ShortName);
                sb.Append('=');
                sb.Append(par.TextValue);
                sb.Append(';');
            }

            return sb.ToString();
        }

        /// <summary>
        /// The last '#' section is the profile name; the first, second and third become mode,
        /// thickness and printer only when there are at least two, three and four sections.
        /// "cad#100#P1#Std" gives (CAD, "100", "P1", "Std"), "cam#Std" gives (PRS, "", "", "Std"),
        /// and "Std" or null give no mode and empty strings. Sections between the third and the
        /// last are ignored.
        /// </summary>
        public static Tuple<EAppMode?, string, string, string> ParseProfileName(string x)
        {
            string[] sections = x?.Split('#').ToArray() ?? Array.Empty<string>();
            string profileName = string.Empty;

            if (sections.Length > 0)
            {
                profileName = sections.Last();
            }

            string appMode = string.Empty;
            if (sections.Length > 1)
            {
                appMode = sections.First();
            }

            string thickness = string.Empty;
            if (sections.Length > 2)
            {
                thickness = sections[1];
            }

            string printer = string.Empty;
            if (sections.Length > 3)
            {
                printer = sections[2];
            }

            EAppMode? mode = null;
            // Only "cad" and "cam", in any case, set a mode; "cam" maps to EAppMode.PRS.
            switch (appMode?.ToLower())
            {
                case "cad":
                    mode = EAppMode.CAD;
                    break;
                case "cam":
                    mode = EAppMode.PRS;
                    break;
            }

            return new Tuple<EAppMode?, string, string, string>(mode, thickness, printer, profileName);
        }

        /// <summary>
        /// Every returned list is sorted so names with more '#' sections, the more specific
        /// profiles, come first. Null data gives an empty list.
        /// </summary>
        public static List<MaterialPropertyValuesCategory> Filter(Material2Property data, EAppMode? mode, string additionalQuery = null, string thicknessQuery = null, string printerQuery = null)
        {
            if (data == null)
            {
                return new List<MaterialPropertyValuesCategory>();
            }

            // This resource string is appended to the profile name and thickness when comparing,
            // so a query carrying it still matches a name stored without it.
            string muSymbol = Resources.GetString("Unit_UM");

            // With neither mode nor name query, every category is returned and the thickness and
            // printer queries are unused.
            if (!mode.HasValue && string.IsNullOrEmpty(additionalQuery))
            {
                return data.PropertyValueCategories.OrderByDescending(c => c.ShortName.Count(ch => ch == '#')).ToList();
            }

            // Here the printer section is not checked. In this filter and the stages below, an
            // empty query, or a category lacking a mode or thickness section, counts as a match
            // for that part.
            if (string.IsNullOrEmpty(printerQuery) || string.Equals(printerQuery, "CustomPrinter", StringComparison.OrdinalIgnoreCase))
            {
                return data.PropertyValueCategories
                    .Where(x => ParseProfileName(x.ShortName) is var (profileMode, profileThickness, profilePrinter, profileName) &&
                                (string.IsNullOrEmpty(additionalQuery) || string.Equals(profileName, additionalQuery, StringComparison.OrdinalIgnoreCase) || string.Equals(profileName + muSymbol, additionalQuery, StringComparison.OrdinalIgnoreCase)) &&
                                (string.IsNullOrEmpty(thicknessQuery) || string.IsNullOrEmpty(profileThickness) || string.Equals(thicknessQuery, profileThickness, StringComparison.OrdinalIgnoreCase) || string.Equals(thicknessQuery, profileThickness + muSymbol, StringComparison.OrdinalIgnoreCase)) &&
                                (!mode.HasValue || !profileMode.HasValue || mode.Value == profileMode.Value))
                    .OrderByDescending(c => c.ShortName.Count(ch => ch == '#')).ToList();
            }

            var stage1 = data.PropertyValueCategories
                .Where(x => ParseProfileName(x.ShortName) is var (profileMode, profileThickness, profilePrinter, profileName) &&
                            (string.IsNullOrEmpty(additionalQuery) || string.Equals(profileName, additionalQuery, StringComparison.OrdinalIgnoreCase) || string.Equals(profileName + muSymbol, additionalQuery, StringComparison.OrdinalIgnoreCase)) &&
                            (string.IsNullOrEmpty(thicknessQuery) || string.IsNullOrEmpty(profileThickness) || string.Equals(thicknessQuery, profileThickness, StringComparison.OrdinalIgnoreCase) || string.Equals(thicknessQuery, profileThickness + muSymbol, StringComparison.OrdinalIgnoreCase)) &&
                            string.Equals(printerQuery, profilePrinter, StringComparison.OrdinalIgnoreCase) &&
                            (!mode.HasValue || !profileMode.HasValue || mode.Value == profileMode.Value))
                .OrderByDescending(c => c.ShortName.Count(ch => ch == '#')).ToList();

            // Stage two keeps categories whose printer is a non-empty proper prefix of the query,
            // so printer "P1" fits the query "P1X".
            var stage2 = data.PropertyValueCategories
                .Where(x => ParseProfileName(x.ShortName) is var (profileMode, profileThickness, profilePrinter, profileName) &&
                            (string.IsNullOrEmpty(additionalQuery) || string.Equals(profileName, additionalQuery, StringComparison.OrdinalIgnoreCase) || string.Equals(profileName + muSymbol, additionalQuery, StringComparison.OrdinalIgnoreCase)) &&
                            (string.IsNullOrEmpty(thicknessQuery) || string.IsNullOrEmpty(profileThickness) || string.Equals(thicknessQuery, profileThickness, StringComparison.OrdinalIgnoreCase) || string.Equals(thicknessQuery, profileThickness + muSymbol, StringComparison.OrdinalIgnoreCase)) &&
                            !string.IsNullOrEmpty(profilePrinter) && printerQuery.StartsWith(profilePrinter, StringComparison.OrdinalIgnoreCase) && !string.Equals(printerQuery, profilePrinter, StringComparison.OrdinalIgnoreCase) &&
                            (!mode.HasValue || !profileMode.HasValue || mode.Value == profileMode.Value))
                .OrderByDescending(c => c.ShortName.Count(ch => ch == '#')).ToList();

            var stage3 = data.PropertyValueCategories
                .Where(x => ParseProfileName(x.ShortName) is var (profileMode, profileThickness, profilePrinter, profileName) &&
                            (string.IsNullOrEmpty(additionalQuery) || string.Equals(profileName, additionalQuery, StringComparison.OrdinalIgnoreCase) || string.Equals(profileName + muSymbol, additionalQuery, StringComparison.OrdinalIgnoreCase)) &&
                            (string.IsNullOrEmpty(thicknessQuery) || string.IsNullOrEmpty(profileThickness) || string.Equals(thicknessQuery, profileThickness, StringComparison.OrdinalIgnoreCase) || string.Equals(thicknessQuery, profileThickness + muSymbol, StringComparison.OrdinalIgnoreCase)) &&
                            string.IsNullOrEmpty(profilePrinter) &&
                            (!mode.HasValue || !profileMode.HasValue || mode.Value == profileMode.Value))
                .OrderByDescending(c => c.ShortName.Count(ch => ch == '#')).ToList();

            // Only the first non-empty stage survives. With the query "P1X" and categories
            // "cad#100#P1#Std" and "cad#Std", stage one is empty and stage two holds the first, so
            // stage three is cleared and only the first is returned.
            if (stage1.Any()) stage2.Clear();
            stage1.AddRange(stage2);

            if (stage1.Any()) stage3.Clear();
            stage1.AddRange(stage3);

            return stage1.Distinct().ToList();
        }
        #endregion

        #region Configuration handling

        /// <summary>
        /// With no '#', LastIndexOf gives -1 and the whole string is returned; "a#b#c" gives "c". A
        /// null str throws.
        /// </summary>
        public static string Decorate(string str)
        {
            return str.Substring(str.LastIndexOf('#') + 1);
        }

        /// <summary>
        /// A property missing from dst is added from src. When both sides are plain values, update
        /// replaces dst's value if they differ beyond letter case; without update a log gets a
        /// conflict line instead. Objects and arrays go through MergeWTDTokens, which calls back
        /// here for objects, so the merge recurses to any depth; differing token kinds stay as in
        /// dst.
        /// </summary>
        public static void MergeWTDObjects(JObject dst, JObject src, bool update, StringBuilder log = null)
        {
            var formatting = Formatting.None;
            foreach (var srcpair in src)
            {
                if (!dst.TryGetValue(srcpair.Key, out var dstpair))
                {
                    // Property of src is missing in dst, adding it and continue to next property:
                    dst.Add(srcpair.Key, srcpair.Value);
                    continue;
                }
                else if (dstpair is JValue dstvalue && srcpair.Value is JValue srcvalue)
                {
                    // Simple update:
                    if (update && !string.Equals(dstvalue.ToString(formatting), srcvalue.ToString(formatting), StringComparison.OrdinalIgnoreCase))
                    {
                        // Remove then Add moves the replaced property to the end of dst.
                        dst.Remove(srcpair.Key);
                        dst.Add(srcpair.Key, srcvalue);
                        continue;
                    }

                    if (!update && log != null)
                    {
                        string srcStr = srcvalue.ToString(formatting);
                        string dstStr = dstvalue.ToString(formatting);
                        if (!string.Equals(dstStr, srcStr, StringComparison.OrdinalIgnoreCase))
                        {
                            log.AppendLine($"Conflicting value of {dstpair.Path}: {dstStr} remains, {srcStr} was suggested");
                        }
                    }
                }
                MergeWTDTokens(dstpair, srcpair.Value, update, log);
            }
        }

        private static void MergeWTDTokens(JToken dst, JToken src, bool update, StringBuilder log = null)
        {
            var formatting = Formatting.None;
            if (src is JArray srcarray && dst is JArray dstarray)
            {
                foreach (var srcchild in srcarray)
                {
                    // Array elements are matched by "id", or by "materialpropertyid" when the
                    // source element has it, with names compared ignoring case.
                    string tag = "id", alternative = "materialpropertyid";
                    bool Predicate(JProperty c) => string.Equals(c.Name, alternative, StringComparison.OrdinalIgnoreCase);
                    if (srcchild.OfType<JProperty>().FirstOrDefault(Predicate) != null)
                    {
                        tag = alternative;
                    }

                    bool Predicate1(JProperty c) => string.Equals(c.Name, tag, StringComparison.OrdinalIgnoreCase);
                    if (srcchild.OfType<JProperty>().FirstOrDefault(Predicate1) is { } srcchildid)
                    {
                        string sID = srcchildid.Value.Value<string>();

                        bool Predicate2(JProperty c) => string.Equals(c.Name, tag, StringComparison.OrdinalIgnoreCase);
                        // Ids compare as strings with exact case. An unmatched element is
                        // appended; a matched one is merged when updating, or compared after
                        // FormatJson on both sides and logged when not.
                        if (dstarray.FirstOrDefault(d => string.Equals(sID,
                                d.OfType<JProperty>().FirstOrDefault(Predicate2)?.Value.Value<string>())) is { } dstchild)
                        {
                            if (update)
                            {
                                MergeWTDTokens(dstchild, srcchild, true, log);
                            }

                            if (!update)
                            {
                                var dstStr = FormatJson(dstchild.ToString(formatting));
                                var srcStr = FormatJson(srcchild.ToString(formatting));
                                if (!string.Equals(dstStr, srcStr, StringComparison.OrdinalIgnoreCase) && log != null)
                                {
                                    log!.AppendLine($"Conflicting value of {dstchild.Path}: {dstStr} remains, {srcStr} was suggested");
                                }
                            }
                        }
                        else
                        {
                            dstarray.Add(srcchild);
                        }
                    }
                    else if (update && srcchild is JValue)
                    {
                        if (dstarray.Any()) dstarray.RemoveAt(dstarray.Count - 1);
                        dstarray.Add(srcchild);
                    }
                    else if (!update && srcchild is JValue)
                    {
                        var dstStr = FormatJson(dstarray.FirstOrDefault()?.ToString(formatting));
                        var srcStr = FormatJson(srcchild.ToString(formatting));
                        if (dst.Count() != 1 || !string.Equals(dstStr, srcStr, StringComparison.OrdinalIgnoreCase))
                        {
                            if (log != null)
                            {
                                log.AppendLine($"Conflicting value of {dstarray.Path}: {dstStr} remains, {srcStr} was suggested");
                            }
                        }
                    }
                }
            }
            else if (src is JObject srco && dst is JObject dsto)
            {
                MergeWTDObjects(dsto, srco, update, log);
            }
        }

        /// <summary>
        /// src is changed as well, since the "µm" removal below writes into its value categories.
        /// </summary>
        public static void MergeConfigurations(Configuration dst, Configuration src, bool update, StringBuilder log = null)
        {
            JObject dstObj, srcObj;

            // Removes the 'µm' appendix from all thickness property values.
            foreach (var material in src.Materials)
            {
                foreach (var property in material.Properties)
                {
                    // ShortName, DisplayName and DisplayNameJson all get the DisplayNameJson text
                    // without "µm", so "cad#100µm#Std" becomes "cad#100#Std". A null
                    // DisplayNameJson throws.
                    foreach (var values in property.PropertyValueCategories)
                    {
                        var displayNameJson = values.DisplayNameJson;
                        if (displayNameJson.Contains("µm"))
                        {
                            displayNameJson = displayNameJson.Replace("µm", string.Empty);
                            values.ShortName = displayNameJson;
                            values.DisplayName = displayNameJson;
                            values.DisplayNameJson = displayNameJson;
                        }
                    }
                }
            }

            dstObj = JObject.Parse(JsonConvert.SerializeObject(dst));
            srcObj = JObject.Parse(JsonConvert.SerializeObject(src));

            MergeWTDObjects(dstObj, srcObj, update, log);

            // The lists are emptied before the merged tree is written back, so their content comes
            // from the merged JSON, which already holds dst's entries plus what src added.
            // Sortings is read without a null check and must be set.
            dst.BooleanWorkTypeFields?.Clear();
            dst.BooleanWorkTypeMaterialFields?.Clear();
            dst.CamTypes?.Clear();
            dst.GroupAttributes?.Clear();
            dst.MaterialProperties?.Clear();
            dst.Materials?.Clear();
            dst.MatrialAbutmentTypes?.Clear();
            dst.NumericEnumerativeWorkTypeFields?.Clear();
            dst.NumericEnumerativeWorkTypeMaterialFields?.Clear();
            dst.NumericWorkTypeFields?.Clear();
            dst.NumericWorkTypeMaterialFields?.Clear();
            dst.TextWorkTypeFields?.Clear();
            dst.TextWorkTypeMaterialFields?.Clear();
            dst.ProfileWorkTypeFields?.Clear();
            dst.ProfileWorkTypeMaterialFields?.Clear();
            dst.TreatmentParameters?.Clear();
            dst.WorkTypes?.Clear();
            dst.WorkTypeMaterials?.Clear();
            dst.WorkTypeGroups?.Clear();
            dst.Fields?.BooleanFields?.Clear();
            dst.Fields?.NumericEnumerativeFields?.Clear();
            dst.Fields?.NumericFields?.Clear();
            dst.Fields?.TextFields?.Clear();
            dst.Fields?.ProfileFields?.Clear();
            dst.Sortings.SortedWorkTypeGroups?.Clear();

            dstObj.Populate(dst);
        }


        /// <summary>
        /// Outside string literals, whitespace is removed, ':' becomes ": ", ',' '{' and '[' are
        /// followed by a line break and indentation, and '}' and ']' start a new line one level
        /// less. "{\"a\":[1,2]}" becomes six lines: "{", "  \"a\": [", "    1,", "    2", "  ]",
        /// "}". Null gives an empty string.
        /// </summary>
        public static string FormatJson(string json, string indent = "  ")
        {
            int indentation = 0;
            int quoteCount = 0;
            int escapeCount = 0;

            var result = json ?? string.Empty;
            // The counters are shared by all steps, and LINQ streams each character through every
            // step before the next; materializing between steps would move the indentation before
            // commas and closers read it. A backslash marks the next character escaped so \" does
            // not change quoteCount, and an odd quoteCount means inside a string.
            result = string.Concat(result
                .Select(ch => new { ch, escaped = (ch == '\\' ? escapeCount++ : escapeCount > 0 ? escapeCount-- : escapeCount) > 0 })
                .Select(a => new { a, quote = a.ch == '"' && !a.escaped ? quoteCount++ : quoteCount })
                .Select(a => new { a, unquoted = (a.quote % 2) == 0 })
                .Select(a => new { a, colon = a.a.a.ch == ':' && a.unquoted ? ": " : null })
                .Select(a => new { a, nospace = char.IsWhiteSpace(a.a.a.a.ch) && a.a.unquoted ? string.Empty : null })
                .Select(a => new { a, linebreak = a.a.a.a.a.ch == ',' && a.a.a.unquoted ? $"{a.a.a.a.a.ch}{Environment.NewLine}{string.Concat(Enumerable.Repeat(indent, indentation))}" : null })
                .Select(a => new { a, openChar = (a.a.a.a.a.a.ch == '{' || a.a.a.a.a.a.ch == '[') && a.a.a.a.unquoted ? $"{a.a.a.a.a.a.ch}{Environment.NewLine}{string.Concat(Enumerable.Repeat(indent, ++indentation))}" : a.a.a.a.a.a.ch.ToString() })
                .Select(a => new { a, closeChar = (a.a.a.a.a.a.a.ch == '}' || a.a.a.a.a.a.a.ch == ']') && a.a.a.a.a.unquoted ? $"{Environment.NewLine}{string.Concat(Enumerable.Repeat(indent, --indentation))}{a.a.a.a.a.a.a.ch}" : a.a.a.a.a.a.a.ch.ToString() })
                .Select(a => a.a.a.a.a.colon ?? a.a.a.a.nospace ?? a.a.a.linebreak ?? (a.a.openChar.Length > 1 ? a.a.openChar : a.closeChar)));
            return result;
        }


        #endregion
    }
}
