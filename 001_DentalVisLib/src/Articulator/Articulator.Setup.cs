/*
 * Reads articulator parameters from XML and applies them to the rendered model. LoadDefaults
 * resets the parameters, registers an opacity slider and loads a file. It then passes every
 * DefaultHeader element to ParseParameter, which picks a parameter type from the element's
 * children or text and stores it through UpdateParameterContainers. SetupVisibilityAsync,
 * SetupGeometryAsync and SetupParameters then read those containers. They set opacity, place and
 * parent the named renderer groups, and show the parameters in the UI.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Numerics;
using System.Xml.Linq;
using Vortice;
using Vortice.Mathematics;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.VisLibPP;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.Application3D;
using Dental.Utils.Core.Async;
using Dental.Utils.Parameters;

namespace Dental.VisLib.Articulator
{
	public partial class Articulator : ManagedEntity
	{
		/// <summary>
		/// Shapes are tried in a fixed order: x/y/z vector, min/max range with range bounds, plain
		/// range, value list, then the element's own text as float, bool or hex color. The first
		/// match stores the parameter and returns true. False means nothing was recognised and no
		/// container was touched. An element with both x/y/z and Value therefore becomes a vector.
		/// </summary>
		bool ParseParameter(XElement e)
		{
			var paramName = e.Name.LocalName;

			// Each Update child sets one flag, compared without regard to case, and the flags are
			// passed on unchanged to UpdateParameterContainers; unknown or repeated values have no
			// further effect.
			var updateGeometry = false;
			var updateVisibility = false;
			var updateMovement = false;
			var updateSpreadSheet = false;
			var updateOcclusion = false;

			foreach (var updateElement in e.Elements("Update"))
			{
				switch (updateElement.Value.ToLowerInvariant())
				{
					case "geometry": updateGeometry = true; break;
					case "visibility": updateVisibility = true; break;
					case "movement": updateMovement = true; break;
					case "parameters": updateSpreadSheet = true; break;
					case "occlusion": updateOcclusion = true; break;
				}
			}

			// Category children are ORed into one flag set, so an element may belong to several
			// categories; with none it stays None.
			var category = EArticulatorParameterCategory.None;
			foreach (var categoryElement in e.Elements("Category"))
			{
				switch (categoryElement.Value.ToLowerInvariant())
				{
					case "articulator": category |= EArticulatorParameterCategory.Articulator; break;
					case "patient": category |= EArticulatorParameterCategory.Patient; break;
					case "movement": category |= EArticulatorParameterCategory.Movement; break;
					case "articulation": category |= EArticulatorParameterCategory.Articulation; break;
				}
			}

			var oe = e.Element("Order");
			// A missing Order element or one whose text AsInt cannot read gives int.MaxValue.
			var order = oe == null ? int.MaxValue : oe.Value.AsInt() ?? int.MaxValue;

			var xe = e.Element("x");
			var ye = e.Element("y");
			var ze = e.Element("z");
			// All three components must be present; a component whose text cannot be read as a
			// float becomes 0 instead of rejecting the element.
			if (xe != null && ye != null && ze != null)
			{
				var vc = new Vector3(xe.Value.AsFloat() ?? 0, ye.Value.AsFloat() ?? 0, ze.Value.AsFloat() ?? 0);

				var v3p = new ArticulatorVector3ValueParameter(paramName, vc, category, order);
				UpdateParameterContainers(v3p, paramName, _vectorParameters, updateGeometry, updateVisibility, updateMovement, updateSpreadSheet, updateOcclusion);

				return true;
			}

			var ve = e.Element("Value");
			var mine = e.Element("MinValue");
			var maxe = e.Element("MaxValue");
			var te = e.Element("Type");
			var se = e.Element("Step");
			var use = e.Element("Unit");

			var mincve = e.Element("MinRangeValue");
			var maxcve = e.Element("MaxRangeValue");
			// This test must come before the plain range branch, whose condition is a subset of
			// this one and would otherwise take these elements.
			if (ve != null && mine != null && maxe != null && te != null && mincve != null && maxcve != null)
			{
				var mine_ = mine.Value.AsFloat() ?? 0;
				var maxfe = maxe.Value.AsFloat() ?? 0;
				var mincve_ = mincve.Value.AsFloat() ?? 0;
				var maxcve_ = maxcve.Value.AsFloat() ?? 0;
				// Without a Step element the step is one hundredth of the span, e.g. MinValue 0
				// and MaxValue 50 give 0.5.
				var stepfe = se?.Value.AsFloat() ?? (maxfe - mine_) * 0.01f;

				var typestr = te.Value;
				var unit = use?.Value ?? string.Empty;

				var param = new ArticulatorSingleMinMaxRangeParameter(typestr, mine_, maxfe, mincve_, maxcve_, ve.Value.AsFloat() ?? 0, stepfe, category, unit, order);
				// Range-type parameters are keyed by the Type text, not by the element name as
				// vectors and single values are.
				UpdateParameterContainers(param, typestr, _minMaxRangeParameters, updateGeometry, updateVisibility, updateMovement, updateSpreadSheet, updateOcclusion);

				// Only this branch refreshes _dynamicInRangeChain after storing its parameter.
				_dynamicInRangeChain.Update();
				return true;
			}
			else if (ve != null && mine != null && maxe != null && te != null)
			{
				var minfe = mine.Value.AsFloat() ?? 0;
				var maxfe = maxe.Value.AsFloat() ?? 0;
				var stepfe = se?.Value.AsFloat() ?? (maxfe - minfe) * 0.01f;

				var typestr = te.Value;
				var unit = use?.Value ?? string.Empty;

				var param = new ArticulatorSingleRangeParameter(typestr, minfe, maxfe, ve.Value.AsFloat() ?? 0, stepfe, category, unit, order);
				UpdateParameterContainers(param, typestr, _rangeParameters, updateGeometry, updateVisibility, updateMovement, updateSpreadSheet, updateOcclusion);

				return true;
			}
			// The list is built as Value followed by every Values child, e.g. Value "A" with
			// Values "B" and "C" gives ["A", "B", "C"].
			var ves = e.Elements("Values").ToArray();
			if (ve != null && ves != null && ves.Any() && te != null)
			{
				var value = ve.Value;
				var valuesList = ves.Select((value) => { return value.Value; }).ToList();
				valuesList.Insert(0, value);

				var typestr = te.Value;

				var param = new ArticulatorListParameter<string>(typestr, value, category, valuesList, order);
				UpdateParameterContainers(param, typestr, _listParameters, updateGeometry, updateVisibility, updateMovement, updateSpreadSheet, updateOcclusion);

				return true;
			}

			// Only the element's own text nodes are read, so child elements such as Unit, Category,
			// Update or Order do not leak into the value.
			var str = string.Concat(e.Nodes().OfType<XText>().Select((t) => { return t.Value; })).Trim();

			// Float is tried before bool, so any text AsFloat accepts is stored as a single value
			// and never reaches the bool check.
			var fo = str.AsFloat();
			var unitStr = use?.Value ?? string.Empty;
			if (fo != null)
			{
				var param = new ArticulatorSingleValueParameter(paramName, (float)fo, category, unitStr, order);
				UpdateParameterContainers(param, paramName, _singleParameters, updateGeometry, updateVisibility, updateMovement, updateSpreadSheet, updateOcclusion);

				return true;
			}

			var bo = str.AsBool();
			if (bo != null)
			{
				var param = new ArticulatorBoolValueParameter(paramName, (bool)bo, category, order);
				UpdateParameterContainers(param, paramName, _booleanParameters, updateGeometry, updateVisibility, updateMovement, updateSpreadSheet, updateOcclusion);

				return true;
			}

			// "#RRGGBB" (7 characters) and "#AARRGGBB" (9 characters) both go to the color
			// container; ParseColor tells them apart by length, and other strings starting with
			// '#' fall through to false.
			if (str.IndexOf('#') == 0 && str.Length == 7)
			{
				var param = new ArticulatorColor4ValueParameter(paramName, ParseColor(str), category, order);
				UpdateParameterContainers(param, paramName, _colorParameters, updateGeometry, updateVisibility, updateMovement, updateSpreadSheet, updateOcclusion);
				
				return true;
			}
			else if (str.IndexOf('#') == 0 && str.Length == 9)
			{
				var param = new ArticulatorColor4ValueParameter(paramName, ParseColor(str), category, order);
				UpdateParameterContainers(param, paramName, _colorParameters, updateGeometry, updateVisibility, updateMovement, updateSpreadSheet, updateOcclusion);
				
				return true;
			}

			return false;
		}

		/// <summary>
		/// Each two-digit hex pair is read as a byte and divided by 255; the 9-character form
		/// carries alpha first. E.g. "#80FF0000" gives a = 128/255 ≈ 0.502, r = 1, g = 0, b = 0. A
		/// pair AsHexByte rejects becomes 0, and any other string gives white.
		/// </summary>
		static Color4 ParseColor(string s)
		{
			// ARGB
			if (s.IndexOf('#') == 0 && s.Length == 9)
			{
				var a = s.Substring(1, 2).AsHexByte().GetValueOrDefault();
				var r = s.Substring(3, 2).AsHexByte().GetValueOrDefault();
				var g = s.Substring(5, 2).AsHexByte().GetValueOrDefault();
				var b = s.Substring(7, 2).AsHexByte().GetValueOrDefault();
				return new Color4((float)r / (float)byte.MaxValue, (float)g / (float)byte.MaxValue, (float)b / (float)byte.MaxValue, (float)a / (float)byte.MaxValue);
			}
			else if (s.IndexOf('#') == 0 && s.Length == 7)
			{
				var r = s.Substring(1, 2).AsHexByte().GetValueOrDefault();
				var g = s.Substring(3, 2).AsHexByte().GetValueOrDefault();
				var b = s.Substring(5, 2).AsHexByte().GetValueOrDefault();
				return new Color4((float)r / (float)byte.MaxValue, (float)g / (float)byte.MaxValue, (float)b / (float)byte.MaxValue, 1f);
			}

			return Colors.White;
		}

		/// <summary>
		/// Accepts only the 7-character "#RRGGBB" form, with the same per-pair division by 255;
		/// everything else yields white.
		/// </summary>
		static Color3 ParseColor3(string s)
		{
			// RGB
			if (s.IndexOf('#') == 0 && s.Length == 7)
			{
				var r = s.Substring(1, 2).AsHexByte().GetValueOrDefault();
				var g = s.Substring(3, 2).AsHexByte().GetValueOrDefault();
				var b = s.Substring(5, 2).AsHexByte().GetValueOrDefault();
				return new Color3((float)r / (float)byte.MaxValue, (float)g / (float)byte.MaxValue, (float)b / (float)byte.MaxValue);
			}

			return Color3s.White;
		}

		/// <summary>
		/// ResetParameters runs first so parameters from an earlier load are gone. The opacity
		/// parameter is then added with range 0 to 1, start 0, step 0.05 and no update flags, and
		/// its change handler forwards each new value to Opacity.SetAsync.
		/// </summary>
		async Task LoadDefaults(string path)
		{
			ResetParameters();

			var opacityP = new ArticulatorSingleRangeParameter(OpacityPName, 0f, 1f, 0f, 0.05f, EArticulatorParameterCategory.Patient | EArticulatorParameterCategory.Movement, string.Empty, int.MaxValue);
			UpdateParameterContainers(opacityP, OpacityPName, _rangeParameters, false, false, false, false, false);

			opacityP.ValueChangedAsync.Add((args) =>
			{
				return Opacity.SetAsync(opacityP.Value);
			});

			// The path is made rooted before it is lowercased, so the whole rooted path is
			// lowercased.
			path = Legacy.PrependIfNotRooted(path);
			path = path.ToLowerInvariant();

			var doc = await LoadXMLContent(path);

			// When the file is missing, doc is null and only the opacity parameter exists
			// afterwards. Descendants matches DefaultHeader elements at any depth, in document
			// order, and each one's ParseParameter result is ignored.
			var settings = doc?.Root?.Descendants(DefaultHeader);

			if (settings != null)
				foreach (var setting in settings)
					ParseParameter(setting);
		}

		/// <summary>
		/// Returns null only when no file is found at the path; XDocument.Parse throws on malformed
		/// text rather than returning null.
		/// </summary>
		static async Task<XDocument?> LoadXMLContent(string path)
		{
			var file = await LTSFile.TryGetFileFromPathAsync(path);
			if (file == null) return null;

			var str = await DataStorage.ReadTextFileAsync(file);

			return XDocument.Parse(str);
		}

		/// <summary>
		/// Every renderer is visible when CastOpacity is above zero. A list parameter decides a
		/// renderer when one of its possible values occurs in the renderer's ID or GeometryName:
		/// activated becomes true only if that value equals the current selection, ignoring case.
		/// E.g. values ["A", "B"] with "B" selected leave "Part_A" hidden and "Part_B" shown. Later
		/// matches overwrite earlier ones, and Activated is assigned only on a match. The substring
		/// test is case-sensitive while the equality test is not.
		/// </summary>
		async Task SetupVisibilityAsync()
		{
			var multiPartRenderers = _mainParts.Union(_decorations).ToArray();

			var opacity = CastOpacity;

			foreach (var mpr in multiPartRenderers)
			{
				bool activated = opacity > 0;
				if (activated)
				{
					foreach (var movementParameter in _listParameters.Values)
					{
						var list = movementParameter.PossibleValues;
						var value = movementParameter.Value;
						foreach (var v in list)
						{
							if (mpr.ID.Contains(v) || mpr.GeometryName.Contains(v))
							{
								activated = v.Equals(value, StringComparison.OrdinalIgnoreCase);
								mpr.Activated = activated;
							}
						}
					}
				}

				// Renderers whose GeometryName contains ProxyName always get opacity 0, whatever
				// the list parameters decided.
				if (mpr.GeometryName.Contains(ProxyName))
					activated = false;

				await mpr.RefreshToStyle(new Style() { Opacity = activated ? opacity : 0f });
			}

			// Debug visuals are always given opacity 0 here.
			foreach (var vis in _debug)
			{
				await vis.RefreshToStyle(new Style() { Opacity = 0.0f }, false);
			}
		}

		async Task SetupGeometryAsync()
		{
			// Rendering of Target stays suspended through every transform change and the final
			// MoveArticulator, and resumes when the using block disposes the region.
			using (new D3DApp.SuspendRenderingRegion(Target, true))
			{
				var rotRad = IncisalNeedleRotationRadius;
				// The needle tilt is asin(offset / radius), e.g. offset 10 and radius 20 give
				// asin(0.5) ≈ 0.524 rad (30°). A negative radius turns this off: no rotation, and
				// the needle is shifted by the negative offset along Z instead.
				var rotFactor = (float)Math.Asin(HeightIncisalNeedleOffset / rotRad);
				var translationVector = 0f;
				if (rotRad < 0)
				{
					rotFactor = 0f;
					translationVector = -HeightIncisalNeedleOffset;
				}

				// "Incisalneedle" and "IncisalNeedle" are looked up as separate groups. The first
				// gets the full placement from the articulation plane, heights and bias; the
				// second gets only the Z shift and the tilt.
				foreach (MultiPartRenderer mpr in GetGeometryGroup("Incisalneedle"))
				{
					mpr.TranslateLocal = ArticulationPlaneIncisalNeedle +
					 new Vector3(
					   0f,
					   0f,
					   -HeightUpperArticulatorPart - ArticulationPlaneIncisalNeedleMarkerLengthY + translationVector) +
					 IncisalNeedleBias;
					mpr.PivotPoint = new Vector3(0, 0, 0);
					mpr.Rotation2 = new Vector4(Vector3.UnitX, -rotFactor);
				}

				foreach (MultiPartRenderer mpr in GetGeometryGroup("IncisalNeedle"))
				{
					mpr.TranslateLocal = new Vector3(0, 0, translationVector);
					mpr.PivotPoint = new Vector3(0, 0, 0);
					mpr.Rotation2 = new Vector4(Vector3.UnitX, -rotFactor);
				}

				foreach (MultiPartRenderer mpr in GetGeometryGroup("Frontplate"))
				{
					mpr.TranslateLocal = new Vector3(
						0f,
						AnteriorPosteriorDistance,
						-HeightUpperArticulatorPart + HeightFrontPlate
						);
				}

				// The condyle decoration groups are tilted about X by the negated condylar guide
				// angles, which Deg2Rad converts; later groups take their first renderer as
				// ExtParent.
				foreach (MultiPartRenderer mpr in GetGeometryGroup("CondyleRightDecorations"))
				{
					mpr.PivotPoint = new Vector3(0, 0, 0);
					mpr.Rotation1 = new Vector4(Vector3.UnitX, -TiltCondylarGuideRight.Deg2Rad());
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("CondyleLeftDecorations"))
				{
					mpr.PivotPoint = new Vector3(0, 0, 0);
					mpr.Rotation1 = new Vector4(Vector3.UnitX, -TiltCondylarGuideLeft.Deg2Rad());
				}

				// ExtParent is the first renderer of the condyle group, or null when that group is
				// empty. The Y offset sums the axis and movement values, e.g. RotationAxisRight 2,
				// Protrusion 1, Retrusion 0.5 and LaterotrusionRight 0.3 give 2.8.
				foreach (MultiPartRenderer mpr in GetGeometryGroup("SideshiftRightDetail"))
				{
					mpr.ExtParent = GetGeometryGroup("CondyleRightDecorations").FirstOrDefault();
					mpr.TranslateLocal = new Vector3(0f, RotationAxisRight + Protrusion - Retrusion + LaterotrusionRight, 0f);
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("SideshiftLeftDetail"))
				{
					mpr.ExtParent = GetGeometryGroup("CondyleLeftDecorations").FirstOrDefault();
					mpr.TranslateLocal = new Vector3(0f, RotationAxisLeft + Protrusion - Retrusion + LaterotrusionLeft, 0f);
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("SideshiftLeftDecorations"))
				{
					mpr.ExtParent = GetGeometryGroup("CondyleLeftDecorations").FirstOrDefault();
					mpr.TranslateLocal = new Vector3(ImmediateSideshiftLeft, 0, 0);
				}
				// Bennett inserts and condylar guides prefer the sideshift decoration as parent
				// and fall back to the condyle decoration when the sideshift group is empty.
				foreach (MultiPartRenderer mpr in GetGeometryGroup("BennettInsertLeftDecorations"))
				{
					mpr.ExtParent = GetGeometryGroup("SideshiftLeftDecorations").FirstOrDefault() ?? GetGeometryGroup("CondyleLeftDecorations").FirstOrDefault();
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("RetrusionBlockLeftDecorations"))
				{
					mpr.ExtParent = GetGeometryGroup("CondyleLeftDecorations").FirstOrDefault();
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("CondylarguideLeftStatic"))
				{
					mpr.ExtParent = GetGeometryGroup("SideshiftLeftDecorations").FirstOrDefault() ?? GetGeometryGroup("CondyleLeftDecorations").FirstOrDefault();
					mpr.TranslateLocal = new Vector3(-IntercondylarDistance / 2f, 0f, 0f);
				}
				// The guide is moved half the intercondylar distance to the left and its pivot is
				// set by the opposite half. The Bennett angle is negated on the left and used as
				// is on the right, mirroring the two sides.
				foreach (MultiPartRenderer mpr in GetGeometryGroup("CondylarguideLeftDecorations"))
				{
					mpr.ExtParent = GetGeometryGroup("SideshiftLeftDecorations").FirstOrDefault() ?? GetGeometryGroup("CondyleLeftDecorations").FirstOrDefault();
					mpr.TranslateLocal = new Vector3(-IntercondylarDistance / 2f, 0f, 0f);
					mpr.PivotPoint = new Vector3(IntercondylarDistance / 2, 0, 0);
					mpr.Rotation1 = new Vector4(Vector3.UnitZ, -BennettAngleLeft.Deg2Rad());
				}
				// The right sideshift uses the negated ImmediateSideshiftRight, while the left
				// uses ImmediateSideshiftLeft as is, so both shifts point in mirrored X
				// directions.
				foreach (MultiPartRenderer mpr in GetGeometryGroup("SideshiftRightDecorations"))
				{
					mpr.ExtParent = GetGeometryGroup("CondyleRightDecorations").FirstOrDefault();
					mpr.TranslateLocal = new Vector3(-ImmediateSideshiftRight, 0, 0);
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("BennettInsertRightDecorations"))
				{
					mpr.ExtParent = GetGeometryGroup("SideshiftRightDecorations").FirstOrDefault() ?? GetGeometryGroup("CondyleRightDecorations").FirstOrDefault();
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("RetrusionBlockRightDecorations"))
				{
					mpr.ExtParent = GetGeometryGroup("CondyleRightDecorations").FirstOrDefault();
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("CondylarguideRightStatic"))
				{
					mpr.ExtParent = GetGeometryGroup("SideshiftRightDecorations").FirstOrDefault() ?? GetGeometryGroup("CondyleRightDecorations").FirstOrDefault();
					mpr.TranslateLocal = new Vector3(IntercondylarDistance / 2f, 0f, 0f);
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("CondylarguideRightDecorations"))
				{
					mpr.ExtParent = GetGeometryGroup("SideshiftRightDecorations").FirstOrDefault() ?? GetGeometryGroup("CondyleRightDecorations").FirstOrDefault();
					mpr.TranslateLocal = new Vector3(IntercondylarDistance / 2f, 0f, 0f);
					mpr.PivotPoint = new Vector3(-IntercondylarDistance / 2, 0, 0);
					mpr.Rotation1 = new Vector4(Vector3.UnitZ, BennettAngleRight.Deg2Rad());
				}

				// The front plate groups form a parent chain. LowerPartDecorations parents the
				// X-axis group, which parents the left and right XY groups, and those parent
				// FrontplateLeft and FrontplateRight.
				foreach (MultiPartRenderer mpr in GetGeometryGroup("FrontplateAdjustableAroundXAxisDecorations"))
				{
					mpr.ExtParent = GetGeometryGroup("LowerPartDecorations").FirstOrDefault();
					// The pivot has the Y and Z parts of the Frontplate translation negated, plus
					// FrontplateAdjustablePivotPoint, and the X tilt and Z rotation are applied
					// about it.
					mpr.PivotPoint = new Vector3(0, -AnteriorPosteriorDistance, +HeightUpperArticulatorPart - HeightFrontPlate)
						+ FrontplateAdjustablePivotPoint;
					mpr.Rotation1 = new Vector4(Vector3.UnitX, -TiltFrontplate.Deg2Rad());
					mpr.Rotation2 = new Vector4(Vector3.UnitZ, RotationFrontplateZ.Deg2Rad());
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("FrontplateRotOnly"))
				{
					mpr.ExtParent = GetGeometryGroup("LowerPartDecorations").FirstOrDefault();
					mpr.TranslateLocal = Vector3.Zero;
					mpr.PivotPoint = new Vector3(0, -AnteriorPosteriorDistance, 0);
					mpr.Rotation2 = new Vector4(Vector3.UnitZ, RotationFrontplateZ.Deg2Rad());
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("FrontplateAdjustableAroundXYAxisLeftDecorations"))
				{
					mpr.ExtParent = GetGeometryGroup("FrontplateAdjustableAroundXAxisDecorations").FirstOrDefault();
					mpr.TranslateLocal = Vector3.Zero;
					mpr.PivotPoint = FrontplateAdjustablePivotPoint;
					mpr.Rotation1 = new Vector4(Vector3.UnitY, RotationFrontplateYLeft.Deg2Rad());
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("FrontplateAdjustableAroundXYAxisRightDecorations"))
				{
					mpr.ExtParent = GetGeometryGroup("FrontplateAdjustableAroundXAxisDecorations").FirstOrDefault();
					mpr.TranslateLocal = Vector3.Zero;
					mpr.PivotPoint = FrontplateAdjustablePivotPoint;
					mpr.Rotation1 = new Vector4(Vector3.UnitY, -RotationFrontplateYRight.Deg2Rad());
				}

				foreach (MultiPartRenderer mpr in GetGeometryGroup("FrontplateLeft"))
				{
					mpr.ExtParent = GetGeometryGroup("FrontplateAdjustableAroundXYAxisLeftDecorations").FirstOrDefault();
					mpr.TranslateLocal = Vector3.Zero;
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("FrontplateRight"))
				{
					mpr.ExtParent = GetGeometryGroup("FrontplateAdjustableAroundXYAxisRightDecorations").FirstOrDefault();
					mpr.TranslateLocal = Vector3.Zero;
				}
				foreach (MultiPartRenderer mpr in GetGeometryGroup("FrontplateCenter"))
				{
					// FrontplateCenter falls back to the rotation-only group when no X-axis
					// adjustable group exists.
					mpr.ExtParent = GetGeometryGroup("FrontplateAdjustableAroundXAxisDecorations").FirstOrDefault() ?? GetGeometryGroup("FrontplateRotOnly").FirstOrDefault();
					mpr.TranslateLocal = Vector3.Zero;
				}

				await MoveArticulator();
			}
		}

		/// <summary>
		/// The UI list is cleared through a ToArray snapshot, because removing while enumerating
		/// Parameters itself would change the collection mid-loop.
		/// </summary>
		void SetupParameters()
		{
			foreach (var p in Parameters.ToArray())
			{
				Parameters.UIRemove(p);
			}

			// A set collapse flag hides every range parameter whose name equals the flag's name
			// with "collapse" removed, e.g. "condylecollapse" hides "condyle". Replace removes
			// every occurrence and is case-sensitive.
			foreach (var boolP in _booleanParameters.Values.Where((par) => { return par.CollapseParameter != null; }))
			{
				var collapseName = boolP.Name.Replace("collapse", "");
				if (boolP.Value)
				{
					foreach (var p in _rangeParameters.Values.Where((par) => { return par.Name.Equals(collapseName); }))
					{
						p.Hide();
					}
				}
			}

			// All seven containers are exposed after the hiding step, in a fixed order: bool,
			// color, range, min/max range, single, vector and list.
			ExposeParameters<ArticulatorBoolValueParameter>(_booleanParameters);
			ExposeParameters<ArticulatorColor4ValueParameter>(_colorParameters);
			ExposeParameters<ArticulatorSingleRangeParameter>(_rangeParameters);
			ExposeParameters<ArticulatorSingleMinMaxRangeParameter>(_minMaxRangeParameters);
			ExposeParameters<ArticulatorSingleValueParameter>(_singleParameters);
			ExposeParameters<ArticulatorVector3ValueParameter>(_vectorParameters);
			ExposeParameters<ArticulatorListParameter<string>>(_listParameters);
		}
	}
}
