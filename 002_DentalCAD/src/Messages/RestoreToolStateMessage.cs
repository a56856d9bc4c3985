/*
 * Parses a saved tool state into parameter maps used to restore a tool. The constructor splits the
 * text on null characters into name=value entries, lowercasing names and comma-joining repeated
 * names into OptionalData. Text with no null character is treated as the older JSON form: its keys
 * are renamed to current tags and written into both OptionalData and a fresh ParamData. The
 * reference object and history version are then read from the parsed data. SetOptionalParameters
 * builds text in the same entry format, and StripTags removes a prefix and parses the result again
 * as a new message.
 */
using System;
using System.Collections.Generic;
using Dental.CAD.History;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.Utils;
using Dental.VisLib;

namespace Dental.CAD.Messages
{
    public class RestoreToolStateMessage : EventArgs
    {
        /// <summary>
        /// Separates entries in the text data, so a value containing a null character would be
        /// split into two entries.
        /// </summary>
        static private readonly char delimiter = '\0';
        /// <summary>
        /// Each entry is cut at its first equals sign only, so any later equals signs stay in the
        /// value.
        /// </summary>
        static private readonly char equator = '=';
        private const string ReferenceTag = "referencedentalobject";
        public const string EntranceHistoryTag = "entrancehistory";

        /// <summary>
        /// This is the dictionary the caller passed in, unless old-format JSON is converted, in
        /// which case it is replaced by a new one.
        /// </summary>
        private readonly Dictionary<string, string> _paramData;
        private readonly string _textData;
        private readonly byte[] _binaryData;
        private readonly eDentalObject _reference;

        /// <summary>
        /// Becomes true once at least one JSON entry has been converted, even if a later entry
        /// fails.
        /// </summary>
        public readonly bool OldHistoryFormat = false;
        private readonly ulong _historyVersion;

        /// <summary>
        /// Keys are lowercased entry names, or the renamed tags for old-format JSON. Values of
        /// repeated names are joined with commas.
        /// </summary>
        private readonly Dictionary<string, string> _optionalData = new Dictionary<string, string>();

        public readonly bool IsStart;

        public RestoreToolStateMessage(ETools t, string textData, byte[] binaryData, bool isCoreStateLessRestore,
            Dictionary<string, string> paramData, bool isStart)
        {
            IsStart = isStart;
            Id = t;
            IsCoreStateLessRestore = isCoreStateLessRestore;
            _textData = textData;
            _binaryData = binaryData;
            _paramData = paramData;

            bool oldHistoryFormat = false;
            if(!string.IsNullOrWhiteSpace(_textData))
            {
                var indivVals = _textData.Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);
                // Splitting text that has no delimiter yields just the text itself, so this branch
                // runs exactly when no null character is present.
                if(indivVals.Length == 1 && _textData.IndexOf(delimiter) == -1) // old history format: stringified JSON, many key-value pairs
                {// begin to convert a message from older format
                    _paramData = new Dictionary<string, string>();
                    try
                    {
                        // A failure while parsing or adding ends the conversion. Entries added
                        // before the failure stay, and the empty catch swallows the exception.
                        var dDeserialized = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(_textData);
                        foreach(var entry in dDeserialized)
                        {
                            // Keys are matched case-insensitively, and a key that is not listed is
                            // kept in lowercase, so "Foo" becomes "foo".
                            var va = entry.Key.ToLowerInvariant();
                            string key;
                            switch(va) // from VOM/VBT to VCX
                            {
                                case "thickness":
                                    key = "@DentureBorder_BaseThickness"; break;
                                case "offset":
                                    key = "@Undercuts_Offset"; break;
                                case "backupindex":
                                    key = "backupindex"; break;
                                case "millingdiameter":
                                    key = "@Undercuts_MillingDiameter"; break;
                                case "angle":
                                    key = "@Undercuts_Angle"; break;
                                case "retention":
                                    key = "@Undercuts_AllowUndercutsUpTo"; break;
                                case "insertiondirection":
                                    key = "insertiondirection"; break;
                                // Both old spellings map to the same tag, so JSON that has both
                                // makes the second Add throw.
                                case "applyclicked":
                                case "hasclickedapply":
                                    key = "applied"; break;
                                case "reliefthickness":
                                    key = "@PosteriorPalatalSeal_Relief_Zones"; break;
                                case "ppsthickness":
                                    key = "@PosteriorPalatalSeal_A_Line"; break;
                                case "torusthickness":
                                    key = "@PosteriorPalatalSeal_Torus_Palatinum"; break;
                                case "movex":
                                    // The six move and rotate keys take their tag names from the
                                    // default TeethmasterViewModel instance at run time.
                                    key = Wrapper<ViewModels.Baltic.TeethmasterViewModel>.DefaultInstance.TagForBack; break;
                                case "movey":
                                    key = Wrapper<ViewModels.Baltic.TeethmasterViewModel>.DefaultInstance.TagLeftRight; break;
                                case "movez":
                                    key = Wrapper<ViewModels.Baltic.TeethmasterViewModel>.DefaultInstance.TagUpDown; break;
                                case "rotatex":
                                    key = Wrapper<ViewModels.Baltic.TeethmasterViewModel>.DefaultInstance.TagLeftRightRot; break;
                                case "rotatey":
                                    key = Wrapper<ViewModels.Baltic.TeethmasterViewModel>.DefaultInstance.TagUpDownRot; break;
                                case "rotatez":
                                    key = Wrapper<ViewModels.Baltic.TeethmasterViewModel>.DefaultInstance.TagAroundRot; break;
                                case "teethmasterkey":
                                    key = "teethmasterkey"; break;
                                case "brushsize":
                                    key = "@FreeFormingRadius"; break;
                                case "strength":
                                    key = "@FreeFormingStrength"; break;
                                case "teethremovaloffset":
                                    key = "@FreeFormingTeethRemovalOffsetU"; break;
                                case "freeformingmode":
                                    key = "FreeFormingMode"; break;
                                case "lowerjawchangescount":
                                    key = "LowerJawChangesCount"; break;
                                case "lowerjawvertexcount":
                                    key = "LowerJawVertexCount"; break;
                                case "upperjawvertexcount":
                                    key = "UpperJawVertexCount"; break;
                                case "alignmentselected":
                                    key = "alignmentselected"; break;
                                case "finealignment":
                                    key = "finealignment"; break;
                                case "jawindex":
                                    key = "registrationmode"; break;
                                case "points":
                                    key = "json_points"; break;
                                case "vestibularaddon":
                                    key = "vestibularaddon"; break;
                                case "view":
                                    key = "json_view"; break;
                                case "view1":
                                    key = "json_view1"; break;
                                case "view2":
                                    key = "json_view2"; break;
                                default:
                                    key = va; break;
                            }

                            // Add throws on a duplicate key. A null JSON value is stored as a
                            // null string.
                            _optionalData.Add(key, entry.Value?.ToString());
                            // ParamData values hold the full name=value text: tag
                            // "@Undercuts_Angle" with JSON value 5 gives "@Undercuts_Angle=5".
                            _paramData.Add(key, key + equator + entry.Value?.ToString());
                            oldHistoryFormat = true;
                        }
                    }
                    catch
                    {
                    }
                }

                // This runs for both formats. In the old format the only unit is the whole JSON
                // text, and it is skipped unless it contains an equals sign.
                foreach(var unit in indivVals)
                {
                    var sepInd = unit.IndexOf(equator);
                    if(sepInd == -1)
                    {
                        continue;
                    }
                    // Names are lowercased and values are kept as written, so "Angle=5=x" gives
                    // name "angle" and value "5=x".
                    string paramName = unit.Substring(0, sepInd).ToLowerInvariant();
                    string paramValue = unit.Substring(sepInd + 1);
                    if(_optionalData.ContainsKey(paramName)) // for those tags that the system has to append. For instance: applied
                    {
                        // "applied=a" followed by "applied=b" leaves "a,b".
                        _optionalData[paramName] += ',' + paramValue;
                    }
                    else
                    {
                        _optionalData.Add(paramName, paramValue);
                    };
                }
            }

            OldHistoryFormat = oldHistoryFormat;
            // Reads the referencedentalobject tag into _reference. In the old format, a non-null
            // referenceobject entry replaces it.
            this.ParseSafelyAndMigrate(ReferenceTag, out _reference);
            if(OldHistoryFormat)
            {
                this.ParseSafelyAndMigrate("referenceobject", out eDentalObject referenceObject);
                if(!referenceObject.IsNull()) _reference = referenceObject;
            }

            // 0UL is the default passed in for the history version.
            this.ParseSafely("historyversion", out ulong v, 0UL, Conversions.AsULong);
            _historyVersion = v;
        }

        public ETools Id { get; }

        public bool IsCoreStateLessRestore { get; }

        /// <summary>
        /// Checks only the text and the binary data, both of which must be null or empty. The
        /// parameter maps are not considered.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(_textData) && (_binaryData == null || _binaryData.Length == 0);

        /// <summary> Zero or more parameter pairs used to restore the parameters </summary>
        public Dictionary<string, string> ParamData => _paramData;
        /// <summary> Zero or more parameter pairs that may be ignored by a tool </summary>
        public Dictionary<string, string> OptionalData => _optionalData;

        public eDentalObject Reference => _reference;

        /// <summary>
        /// True when the lookup of the entrancehistory entry in OptionalData returns a non-empty
        /// string.
        /// </summary>
        public bool IsEntranceHistory => !string.IsNullOrEmpty(OptionalData?.GetSafelyC(EntranceHistoryTag));

        public ulong HistoryVersion => _historyVersion;

        /// <summary>
        /// Decodes the binary payload into a list of T via DataStorage.LoadBinary.
        /// </summary>
        public List<T> GetBinaryData<T>() where T: struct => DataStorage.LoadBinary<T>(_binaryData);

        /// <summary>
        /// Builds text the constructor can parse: each pair becomes key, equals sign, value and a
        /// null character, and the reference entry comes last. Values whose key contains "json" in
        /// any case are stringified as JSON first. A map holding only angle 5 gives "angle=5", a
        /// null character, then "referencedentalobject=" with the reference and a final null
        /// character.
        /// </summary>
        public static string SetOptionalParameters(Dictionary<string, object> parameters, eDentalObject reference)
        {
            System.Text.StringBuilder paramBuilder = new System.Text.StringBuilder();
            foreach(var param in parameters)
            {
                var value = param.Key.IndexOf("json", StringComparison.OrdinalIgnoreCase) != -1 ? Utils.Extensions.StringifyJson(param.Value) : param.Value;
                paramBuilder.Append(param.Key);
                paramBuilder.Append(equator);
                paramBuilder.Append(value);
                paramBuilder.Append(delimiter);
            }

            paramBuilder.Append(ReferenceTag);
            paramBuilder.Append(equator);
            paramBuilder.Append(reference);
            paramBuilder.Append(delimiter);
            return paramBuilder.ToSafeString();
        }

        /// <summary>
        /// Removes every occurrence of the prefix from the text, ignoring case, then parses it into
        /// a new message. The new message reuses the same binary data and the same ParamData
        /// dictionary.
        /// </summary>
        public RestoreToolStateMessage StripTags(string prefix, bool isStart) => new RestoreToolStateMessage(this.Id, this._textData?.Replace(prefix, string.Empty, StringComparison.InvariantCultureIgnoreCase), this._binaryData, this.IsCoreStateLessRestore, this._paramData, isStart);
    }
}
