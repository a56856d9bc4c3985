/*
 * Serves a print-studio item with status, tooltip and address strings, a mass estimate that adds a
 * connector cylinder, and platform and plunger checks that sum item masses and test the first item
 * for compatibility. The source file is found again from FullSourcePath without throwing: lookup
 * failures are logged and turned into the DataCorruption flag and a null Source. Typed source
 * paths are stored relative to the item path when that is possible, and connector points are moved
 * by a shift vector. The nested CacheData holds an item's cached analysis values, writes them to a
 * semicolon-separated hex string, reads that string back and merges with an override.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Logic;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.SearchHost;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioItem : TileItem, IDirectSearchable, IPrintStudioChecked
    {
        /*************************************************************************************/
        public class PathEqualityComparer : IEqualityComparer<PrintStudioItem>
        {
            /// <summary>
            /// Paths are compared and hashed ignoring case.
            /// </summary>
            public bool Equals(PrintStudioItem a, PrintStudioItem b) => string.Equals(a?.FullSourcePath, b?.FullSourcePath, StringComparison.InvariantCultureIgnoreCase);
            /// <summary>
            /// A null path hashes to 0, which fits Equals, where two null paths count as equal.
            /// </summary>
            public int GetHashCode(PrintStudioItem instance) => 
                instance.FullSourcePath is string path ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(path) : 0;
        }

        /// <summary>
        /// The tooLong and tooShort parameters are appended in the reverse of their parameter
        /// order, so the short message always comes first.
        /// </summary>
        internal static string CreateToolTipConnectorText(string tooLongConnector, string tooShortConnector, string badAngleConnector, string forcedConnectorMin, string forcedConnectorMax, string forcedConnectorBounds)
        {
            string result = Dental.Utils.Resources.GetString("PrintStudio_Violation_Connector");
            if (!string.IsNullOrEmpty(tooShortConnector)) result += $"\r\n{tooShortConnector}";
            if (!string.IsNullOrEmpty(tooLongConnector)) result += $"\r\n{tooLongConnector}";
            if (!string.IsNullOrEmpty(badAngleConnector)) result += $"\r\n{badAngleConnector}";
            // With no violation message at all, the heading is dropped too, so an empty block adds
            // nothing to the tooltip.
            if (string.IsNullOrEmpty(tooShortConnector) && string.IsNullOrEmpty(tooLongConnector) && string.IsNullOrEmpty(badAngleConnector)) result = string.Empty;
            string result2 = Dental.Utils.Resources.GetString("PrintStudio_Fixes_Connector");
            if (!string.IsNullOrEmpty(forcedConnectorMin)) result2 += $"\r\n{forcedConnectorMin}";
            if (!string.IsNullOrEmpty(forcedConnectorMax)) result2 += $"\r\n{forcedConnectorMax}";
            if (!string.IsNullOrEmpty(forcedConnectorBounds)) result2 += $"\r\n{forcedConnectorBounds}";
            // The fixes block follows the same rule: its heading stays only when at least one
            // forced-connector message is present.
            if (string.IsNullOrEmpty(forcedConnectorMin) && string.IsNullOrEmpty(forcedConnectorMax) && string.IsNullOrEmpty(forcedConnectorBounds)) result2 = string.Empty;
            // A line break goes between the blocks only when both are present; for example, a
            // short violation plus a forced minimum gives heading, message, newline, fixes
            // heading, message.
            if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(result2)) result += "\r\n";
            return result + result2;
        }
        /// <summary>
        /// True when any of the three connector messages is non-empty.
        /// </summary>
        internal static bool Visible_Connector(string tooLongConnector, string tooShortConnector, string badAngleConnector) => !(string.IsNullOrEmpty(tooShortConnector) && string.IsNullOrEmpty(tooLongConnector)) || !string.IsNullOrEmpty(badAngleConnector);
        /// <summary>
        /// Info is available only when a source file exists and either the volume is known or the
        /// global Rectangular setting is on.
        /// </summary>
        internal static bool InfoBool(float? volume, LTSFile source) => ((volume != null) || PrintStudioCore.Instance.Rectangular.Value) && (source != null);
        internal static string InfoColor(bool missingMaterials, float? volume, bool computed, LTSFile source)
        {
            // The state is chosen in this order: not computed gives Computing; computed without
            // InfoBool gives NotReady; otherwise missing materials give MissingMaterial, else
            // Ready.
            var s = computed
                ? InfoBool(volume, source) ? missingMaterials ? "Builder:PrintItem:MissingMaterial" : "Builder:PrintItem:Ready" : "Builder:PrintItem:NotReady"
                : "Builder:PrintItem:Computing";
            return StyleManager.Instance.GetColor(s).ToHexString();
        }
        /// <summary>
        /// Uses the same decision chain as InfoColor, so text and color always name the same state.
        /// </summary>
        internal static string InfoText(bool missingMaterials, float? volume, bool computed, LTSFile source) => Dental.Utils.Resources.GetString(computed ? InfoBool(volume, source) ? missingMaterials ? "MissingMaterial" : "Ready" : "NotReady" : "Computing");
        /// <summary>
        /// Unlike InfoText, this uses MinimalCheck rather than InfoBool, so volume and source play
        /// no part in the result.
        /// </summary>
        private bool InfoIcon(bool missingMaterials, float? volume, bool computed, LTSFile source) => computed && MinimalCheck() && !missingMaterials;
        /// <summary>
        /// Only the file name of the source path goes into the help text, and a null material
        /// becomes an empty string.
        /// </summary>
        internal static string CreateToolTip(string materialUI, string sourcePath) => 
            Dental.Utils.Resources.GetString("Message_PS_HelpFormat", sourcePath != null ? Legacy.GetFileName(sourcePath) : null, materialUI ?? string.Empty);
        /// <summary>
        /// Returns null unless the volume and both connector end points are known.
        /// </summary>
        internal static float? ComputeWeightWC(float? volumeWithoutConnector, Vector3? connectorA, Vector3? connectorB)
        {
            if (connectorA.HasValue && connectorB.HasValue && volumeWithoutConnector.HasValue)
            { 
                // The connector is taken as a cylinder of radius 1.5 between the two points, so
                // its volume is length × π × 2.25; for example, a volume of 100 with points 2
                // apart gives (100 + 14.137) × 0.00097 ≈ 0.1107.
                return (float)((volumeWithoutConnector.Value + (connectorA.Value - connectorB.Value).Length() * Math.PI * 1.5 * 1.5) * 0.0009699999936856329);
            }
            return null;
        }

        internal static string CreateToolTipPrint(bool alreadyPrinted) => alreadyPrinted ? Dental.Utils.Resources.GetString("PrintStudio_Tag_Printed") : string.Empty;

        internal static bool HasOwner(PrintStudioPlatform ownerPla, PrintStudioPlunger ownerPlu) => ownerPla != null || ownerPlu != null;

        private Task OnClickAsync() => ClickAsync.InvokeAsync(this);

        /// <summary>
        /// The platform number wins when it is non-empty, then the plunger number, else an empty
        /// string; the platform and plunger objects are not consulted.
        /// </summary>
        internal static string SelectOwnerNr(PrintStudioPlatform pla, string plaNr, PrintStudioPlunger plu, string pluNr) =>
            !string.IsNullOrEmpty(plaNr) ? plaNr : (!string.IsNullOrEmpty(pluNr) ? pluNr : string.Empty);

        /// <summary>
        /// The position is 1-based, for example index 2 gives "3", and the platform list is used
        /// before the plunger list; an item not found in that list gives "0".
        /// </summary>
        private string ItemPositionText(PrintStudioPlatform pla, PrintStudioPlunger plu) => (pla != null) ? (1 + pla.Items.IndexOf(this)).ToString() : (plu != null) ? (1 + plu.Items.IndexOf(this)).ToString() : string.Empty;

        /// <summary>
        /// Empty parts are left out together with their backslash; for example ("P1","2","3") gives
        /// "P1\2\3", and ("P1","","3") gives "P1\3".
        /// </summary>
        internal static string CombineAddress(string pla, string plu, string it) => pla + (string.IsNullOrEmpty(plu) ? string.Empty : "\\" + plu) + (string.IsNullOrEmpty(it) ? string.Empty : "\\" + it);

        private async Task UpdateSourceAsync()
        {
            string file = FullSourcePath;
            if (string.IsNullOrEmpty(file)) return;
            // A balancing mass has no file behind it, so it is marked as not corrupt and its
            // source is cleared.
            if (BalancingMass.Value != null)
            {
                DataCorruption.Set(false);
                Source.Set(null);
                return;
            }
            string path = file;
            string directory = Legacy.GetDirectoryName(path);
            string fileName = Legacy.GetFileName(path);

            LTSFile lFile = null;
            try
            {
                LTSFolder lDir = null;
                // A failed folder lookup is logged and leaves lDir null, so the file lookup is
                // skipped and the item ends up marked corrupt instead of throwing.
                try
                {
                    lDir = await LTSFolder.GetFolderFromPathAsync(directory);
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                }
                if (lDir != null)
                {
                    lFile = await lDir.TryGetFileAsync(fileName);
                }
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
            finally
            {
                // Runs on every path past the early returns: a file that could not be resolved,
                // for any reason, sets DataCorruption, and Source always receives the lookup
                // result, which may be null.
                DataCorruption.Set(lFile == null);
                Source.Set(lFile);
            }
        }

        /// <summary>
        /// Turns a rooted path into one relative to the item path; blank, already relative, or
        /// item-less values pass through unchanged.
        /// </summary>
        private string PackUpdateCallback(string value, PropertyBase<string> self)
        {
            if (string.IsNullOrWhiteSpace(value))
                return value;
            if (!Legacy.IsPathRooted(value)) return value;
            string path = GetItemPath();
            if (string.IsNullOrEmpty(path)) return value;
            string rPath = Path.GetRelativePath(path, value);
            // A result that climbs out of the item folder keeps the absolute value; for example,
            // item C:\A with value C:\A\s.stl gives "s.stl", while C:\B\s.stl stays absolute
            // because it would become "..\B\s.stl".
            return rPath.Contains("..", StringComparison.OrdinalIgnoreCase) ? value : rPath;
        }

        private AsyncProperty<GlyphsRenderer> Arrows1()
        {
            return _arrows1;
        }
        private AsyncProperty<GlyphsRenderer> Arrows2()
        {
            return _arrows2;
        }
        private AsyncProperty<eDentalObject> MeshHandleProperty()
        {
            return MeshHandle;
        }
        /// <summary>
        /// A new mesh handle triggers a fresh collider computation for this item.
        /// </summary>
        private Task MeshHandleAsync(eDentalObject o) => PrintStudioCore.Instance.ComputeColliderAsync(this);
        /// <summary>
        /// Changes to the mesh, to the multi-teeth state and to the volume all rerun the rare
        /// analysis with settings applied.
        /// </summary>
        private Task MeshHandleChangedAsync() => PerformAnalysisAsync(applySettings: true, rare: true);
        private AsyncProperty<eDentalObject> CylinderHandleProperty()
        {
            return CylinderHandle;
        }
        private AsyncPropertyA<eDentalObject> CylindersHandlesProperty()
        {
            return CylindersHandles;
        }
        private AsyncProperty<eDentalObject> TransformedHandleProperty()
        {
            return TransformedHandle;
        }

        private Task UnassignImplAsync() => UnassignImplAsync(false);
        private Task InvokeModifyMaterialAsync() => ModifyMaterialImplAsync.InvokeAsync(this);

        private Task DisposeImplAsync() => DeleteImplAsync(false);
        /// <summary>
        /// The first element is the summed mass, the second is true when the platform holds any
        /// item, and the third turns false when check is set and the first item fails the plunger
        /// compatibility test.
        /// </summary>
        private static (float totalMass, bool compatible, bool forceContinue) ValidatePlatform(PrintStudioPlatform pla, bool check, string material, string group, string color)
        {
            bool forceContinue = true;
            var items = pla.Items.ToArray();
            var retResult = items.Any();
            if (check)
            {
                var first = items.FirstOrDefault();
                if(first != null)
                {
                    if (!first.CheckPlungerCompatibility(material, group, color))
                        forceContinue = false;
                }
            }
            // Sum skips items whose mass is null, and an empty platform sums to 0.
            var totalMass = items.Sum(pi => pi.MassWithConnector.Value) ?? 0;
            return (totalMass, retResult, forceContinue);
        }
        /// <summary>
        /// Counts the plungers and adds their item masses to the given total, checking only the
        /// first item of each plunger when check is set.
        /// </summary>
        private static (int numOfPlungers, bool compatible, float totalMass) ValidateAsyncPlatform(PrintStudioPlatform pla, bool check, float totalMass, string material, string group, string color)
        {
            bool forceContinue = true;
            int numOfPlungers = 0;
            foreach (var plu in pla.Plungers)
            {
                numOfPlungers++;
                var items = plu.Items.ToArray();
                if(check)
                {
                    var first = items.FirstOrDefault();
                    if(first != null)
                    {
                        if (!first.CheckPlungerCompatibility(material, group, color))
                            forceContinue = false;
                    }
                }
                totalMass += items.Sum(pi => pi.MassWithConnector.Value) ?? 0;

                // The loop stops after the first incompatible plunger, whose count and mass are
                // already included in the result.
                if (!forceContinue) break;
            }

            return (numOfPlungers, forceContinue, totalMass);
        }


        private async Task ShowCylinderAsync4(CorelessMeshRenderer connector, Vector3 cp, Vector3 ap, RendererBase dst, PrintStudioPlunger plu, int c)
        {
            // The reaction is registered before the points are computed, so the connector is
            // interactive once it is shown.
            Vector3? pp = GetPlungerPointInGlobal(plu, c);
            connector.AddReaction((rx, start, end, captured, released) => PlungerPointReaction(start, end, captured, released));
            // The tag joins the item address and connector index; for example, address "P1\2\3"
            // with c = 0 gives "CONNECTORP1\2\3\0".
            connector.UniquePart = "CONNECTOR" + Address.Value + "\\" + c;
            await ComputeConnectorPointsAsync(cp, ap, pp, dst, plu, c, connector);
        }

        /// <summary>
        /// Same point computation as ShowCylinderAsync4, but it does not register a reaction or set
        /// a tag on the renderer.
        /// </summary>
        private Task ShowCylinderAsync3(PrintStudioPlunger plu, int c, Vector3 cp, Vector3 ap, CorelessMeshRenderer dst, RendererBase r)
        {
            Vector3? pp = GetPlungerPointInGlobal(plu, c);
            return ComputeConnectorPointsAsync(cp, ap, pp, r, plu, c, dst);
        }

        /// <summary>
        /// A null point stays null, and only a known point is moved by the shift.
        /// </summary>
        private static void ShowConnectorCylinderAsync(ISyncPropertyByType<Vector3?> prop, Vector3 shift)
        {
            var v = prop.ReadonlyValue;
            if (v != null)
            {
                prop.Set(v.Value + shift);
            }
        }

        /// <summary>
        /// The array is shifted in place, null entries are skipped, and the same array is set back;
        /// a non-null array is required, since Length is read directly.
        /// </summary>
        private static void ShowConnectorCylindersAsync(ISyncPropertyByType<Vector3?[]> prop, Vector3 shift)
        {
            var v = prop.ReadonlyValue;
            for (int i = 0, ic = v.Length; i < ic; i++)
            {
                if (v[i] != null)
                {
                    v[i] = v[i].Value + shift;
                }
            }
            prop.Set(v);
        }

        private IPropertyByType<PrintStudioPlatform> OwnerPla_Value()
        {
            return OwnerPla;
        }
        private IPropertyByType<string> OwnerPla_P_PlatformNr()
        {
            // These accessors return null when the item has no owner of that kind, and otherwise
            // the owner's number property.
            return OwnerPla.Value?.PlatformNr;
        }
        private IPropertyByType<PrintStudioPlunger> OwnerPlu_Value()
        {
            return OwnerPlu;
        }
        private IPropertyByType<string> OwnerPlu_P_PlatformNr()
        {
            return OwnerPlu.Value?.PlatformNr;
        }
        private IPropertyByType<PrintStudioPlatform> OwnerPla_P()
        {
            return OwnerPla;
        }
        private IPropertyByType<string> OwnerPla_P_PlungerNr()
        {
            return OwnerPla.Value?.PlungerNr;
        }
        private IPropertyByType<PrintStudioPlunger> OwnerPlu_P()
        {
            return OwnerPlu;
        }
        private IPropertyByType<string> OwnerPlu_P_PlungerNr()
        {
            return OwnerPlu.Value?.PlungerNr;
        }

        private Task MultiTeethState_ChangedAsync() => PerformAnalysisAsync(applySettings: true, rare: true);
        private Task Volume_ChangedAsync() => PerformAnalysisAsync(applySettings: true, rare: true);

        /// <summary>
        /// A registered validator hook may replace the material value; a null result from the hook,
        /// or a null value with no hook, is stored as an empty string.
        /// </summary>
        private string PackValidateCallback(string value, PropertyBase<string> self) => (MaterialValidatorHook is { } hook ? hook.Invoke(this, value) : value) ?? string.Empty;
        /// <summary>
        /// Only maps null to an empty string.
        /// </summary>
        internal static string PackUpdateCallback_Internal(string value, PropertyBase<string> self) => value ?? string.Empty;

        public partial class CacheData
        {
            /// <summary>
            /// Stored as hex text when written; a null value writes an empty field.
            /// </summary>
            public float? Volume;
            public string Material;
            public string ToothColor;
            public readonly List<Vector3> PreparationLine = new List<Vector3>();
            public readonly List<Vector4> PreparationLineEx = new List<Vector4>();
            public Matrix4x4? M;

            public bool? MultiTeeth;
            public string Indication;
            public Matrix4x4? CI_M;
            public Vector3? V;
            public readonly List<int> ToothNumbers = new List<int>();
            public CacheData() { }

            /// <summary>
            /// Reads the string made by Write: fields are split on ';', each missing field keeps
            /// its default, and a null string leaves the whole object empty. Field 5 is not read.
            /// </summary>
            public CacheData(string s)
            {
                string[] fields = s?.Split(';') ?? Array.Empty<string>();
                if (fields.Length > 0)
                {
                    Volume = fields[0].AsHexFloat();
                }
                if (fields.Length > 1)
                {
                    Material = fields[1];
                }
                if (fields.Length > 2)
                {
                    ToothColor = fields[2];
                }
                if (fields.Length > 3)
                {
                    string t = fields[3];
                    if (!string.IsNullOrWhiteSpace(t))
                    {
                        // Hex text is cut into 8-character chunks, each read as a float, with an
                        // unreadable chunk giving 0; the floats are then grouped by three into
                        // points, so 48 characters give two Vector3 values.
                        IEnumerable<float> preparationLineExRaw = t.SplitByIntoArray(8, z => new string(z).AsHexFloat().GetValueOrDefault());
                        IEnumerable<Vector3> preparationLine = preparationLineExRaw.SplitByIntoArray(3, z => z.ToVector3());
                        PreparationLine.AddRange(preparationLine);
                    }
                }
                if (fields.Length > 4)
                {
                    string t = fields[4];
                    if (!string.IsNullOrWhiteSpace(t))
                    {
                        // The matrix uses the same 8-character float chunks, taken in the order
                        // Write emits M.Value.ToArray().
                        float[] m = t.SplitByIntoArray(8, z => new string(z).AsHexFloat().GetValueOrDefault()).ToArray();
                        M = m.ToMatrix4x4();
                    }
                }
                // Index 5 is skipped here to match the empty field that Write emits.
                if (fields.Length > 6)
                {
                    MultiTeeth = fields[6].AsBool();
                    
                }
                if (fields.Length > 7)
                {
                    Indication = fields[7];
                }
                if (fields.Length > 8)
                {
                    string t = fields[8];
                    if (!string.IsNullOrWhiteSpace(t))
                    {
                        float[] v = t.SplitByIntoArray(8, z => new string(z).AsHexFloat().GetValueOrDefault()).ToArray();
                        V = v.ToVector3();
                    }
                }
                if (fields.Length > 9)
                {
                    string t = fields[9];
                    if (!string.IsNullOrWhiteSpace(t))
                    {
                        // The extended line groups floats by four, so each Vector4 takes 32 hex
                        // characters.
                        IEnumerable<float> preparationLineExRaw = t.SplitByIntoArray(8, z => new string(z).AsHexFloat().GetValueOrDefault());
                        IEnumerable<Vector4> preparationLine = preparationLineExRaw.SplitByIntoArray(4, z => z.ToVector4());
                        PreparationLineEx.AddRange(preparationLine);
                    }
                }
                if (fields.Length > 10)
                {
                    string t = fields[10];
                    if (!string.IsNullOrWhiteSpace(t))
                    {
                        float[] ci_m = t.SplitByIntoArray(8, z => new string(z).AsHexFloat().GetValueOrDefault()).ToArray();
                        CI_M = ci_m.ToMatrix4x4();
                    }
                }
                if (fields.Length > 11)
                {
                    string t = fields[11];
                    if (!string.IsNullOrEmpty(t))
                    {
                        // Tooth numbers are read as 8-character hex integers, which matches the
                        // "x8" format in Write.
                        int[] tn = t.SplitByIntoArray(8, z => new string(z).AsHexInt().GetValueOrDefault()).ToArray();
                        ToothNumbers.AddRange(tn);
                    }
                }
            }

            /// <summary>
            /// Writes the fields in the order the constructor reads them, with ';' after every
            /// field but the last, so an empty object still gives eleven separators and reads back
            /// as empty.
            /// </summary>
            public string Write()
            {
                StringBuilder sb = new StringBuilder();
                if (Volume.HasValue)
                    sb.Append(Conversions.ToHexString(Volume.Value));
                sb.Append(';');
                if (!string.IsNullOrWhiteSpace(Material))
                    sb.Append(Material);
                sb.Append(';');
                if(!string.IsNullOrWhiteSpace(ToothColor))
                    sb.Append(ToothColor);
                sb.Append(';');
                if (PreparationLine.Any())
                {
                    foreach (var v in PreparationLine)
                    {
                        sb.Append(Conversions.ToHexString(v.X));
                        sb.Append(Conversions.ToHexString(v.Y));
                        sb.Append(Conversions.ToHexString(v.Z));
                    }
                }
                sb.Append(';');
                if (M.HasValue)
                {
                    foreach (var f in M.Value.ToArray())
                    {
                        sb.Append(Conversions.ToHexString(f));
                    }
                }
                sb.Append(';');
                // The second separator leaves field 5 empty, which keeps MultiTeeth at index 6.
                sb.Append(';');
                if (MultiTeeth.HasValue)
                {
                    // The flag is written as the bool's text form, not as hex.
                    sb.Append(MultiTeeth.Value);
                }
                sb.Append(';');
                if (!string.IsNullOrWhiteSpace(Indication))
                    sb.Append(Indication);
                sb.Append(';');
                if (V.HasValue)
                {
                    foreach (var f in V.Value.ToArray())
                    {
                        sb.Append(Conversions.ToHexString(f));
                    }
                }
                sb.Append(';');
                if (PreparationLineEx.Any())
                {
                    foreach (var v in PreparationLineEx)
                    {
                        sb.Append(Conversions.ToHexString(v.X));
                        sb.Append(Conversions.ToHexString(v.Y));
                        sb.Append(Conversions.ToHexString(v.Z));
                        sb.Append(Conversions.ToHexString(v.W));
                    }
                }
                sb.Append(';');
                if (CI_M.HasValue)
                {
                    foreach (var f in CI_M.Value.ToArray())
                    {
                        sb.Append(Conversions.ToHexString(f));
                    }
                }
                sb.Append(';');
                if (ToothNumbers.Any())
                {
                    foreach (var tn in ToothNumbers)
                    {
                        // Eight hex digits per number, for example 11 becomes "0000000b".
                        sb.Append(tn.ToString("x8"));
                    }
                }
                return sb.ToString();
            }

            /// <summary>
            /// Values present in the override win and absent ones keep the current value; a null
            /// override changes nothing.
            /// </summary>
            public void Merge(CacheData @override)
            {
                if (@override == null) return;
                Volume = @override.Volume ?? Volume;
                // Blank or whitespace-only strings count as absent for Material and ToothColor,
                // while Indication, checked with IsNullOrEmpty, is replaced even by a
                // whitespace-only value.
                Material = !string.IsNullOrWhiteSpace(@override.Material) ? @override.Material : Material;
                ToothColor = !string.IsNullOrWhiteSpace(@override.ToothColor) ? @override.ToothColor : ToothColor;
                M = @override.M ?? M;
                CI_M = @override.CI_M ?? CI_M;
                V = @override.V ?? V;
                MultiTeeth = @override.MultiTeeth ?? MultiTeeth;
                Indication = !string.IsNullOrEmpty(@override.Indication) ? @override.Indication : Indication;
                // A list is replaced as a whole only when the override list is non-empty, so an
                // empty override list never clears existing data.
                if (@override.PreparationLine.Any())
                {
                    PreparationLine.Clear();
                    PreparationLine.AddRange(@override.PreparationLine);
                }

                if (@override.PreparationLineEx.Any())
                {
                    PreparationLineEx.Clear();
                    PreparationLineEx.AddRange(@override.PreparationLineEx);
                }

                if (@override.ToothNumbers.Any())
                {
                    ToothNumbers.Clear();
                    ToothNumbers.AddRange(@override.ToothNumbers);
                }
            }
        }
    }
}
