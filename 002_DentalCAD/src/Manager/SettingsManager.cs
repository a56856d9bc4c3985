/*
 * Holds the per-session CAD settings as a singleton created on first access. It reads a dental
 * project file, picks the relevant upper and lower jaw treatments for the Talritix, Gnathometer or
 * custom tray worktypes, and copies their boolean, numeric, text and material values into the
 * shared DataManager as data entries and condition flags. Each of the three Extract...RelatedInfo
 * methods first validates the work objects and sets RelevantTreatmentUpperJaw/LowerJaw. Only then
 * does it run the helpers that read those two properties, so the helpers depend on that order. A
 * successful import sets the "importeddataonce" condition, which makes later imports return at
 * once. Tools separately register numeric parameter limits per view model. Callers read values
 * back by field name through MapUpper/MapLower or straight from the treatments.
 */
using Dental.CAD.LibraryReaders;
using Dental.CAD.Managing;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.DataServices;
using Dental.Utils.Models;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib.Core;
using Dental.VisLib.Managing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Dental.Utils.Resources;
using ExportContext = Dental.CAD.Tools.Tools.ExportContext;

namespace Dental.CAD.Manager
{
	public class SettingsManager
	{
		/// <summary>
		/// Starts with no jaw teeth defined and scans unregistered, and allows BD keys only while
		/// the app mode is CAD. The registered handler calls Clean on each app mode change, so
		/// BDKeysCanBeUsed is recomputed for the new mode.
		/// </summary>
		private SettingsManager()
		{
			IsUpperJawToothDefined = false;
			IsLowerJawToothDefined = false;
			BDKeysCanBeUsed = AppModeProperty.Value == EAppMode.CAD;
			ScansRegistered = false;
			ChangeAppModePropertyEvent.Add(() =>
			{
				Clean();
				return Task.CompletedTask;
			});
		}

		/// <summary>
		/// Numeric parameter limits keyed first by parameter and then by the tool view model that
		/// registered them. The null view-model key holds values shared by all tools, which the
		/// private GetNumericParameter merges into each tool's entry.
		/// </summary>
		private readonly Dictionary<
			ENumericParameterEnum,
			DictionaryWithNull<ToolViewModelBase, NumericParameter>
		>
			_toolConfigurations = [];

		#region public fields
		private static SettingsManager instance = null;

		/// <summary>
		/// The constructor is private, so this property is the only way to reach the instance; the
		/// import helpers also write through it.
		/// </summary>
		public static SettingsManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SettingsManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// The Talritix import stores this in hyphenated form, doubling a single value, so "X" is
		/// kept as "X-X".
		/// </summary>
		public string SolbeNorelection { get; set; }

		/// <summary>
		/// Set by the Talritix import only when the project's bdkeysize matches an entry in the BD
		/// keys catalog.
		/// </summary>
		public string KeySize { get; set; }

		public bool BDKeysCanBeUsed { get; set; }

		/// <summary>
		/// Computed by AddScansRegisteredInfo from the relevant treatments; see there for which
		/// field wins.
		/// </summary>
		public bool ScansRegistered { get; set; }

		/// <summary>
		/// Filled by ExtractJawHasWorktypeInfo from the project's work objects.
		/// </summary>
		public bool IsUpperJawToothDefined { get; set; }

		public bool IsLowerJawToothDefined { get; set; }
		#endregion

		/// <summary>
		/// Returns this object to its constructor state, and also clears the tool parameter
		/// registrations and the relevant treatments. DataManager entries and conditions are left
		/// as they are.
		/// </summary>
		public void Clean()
		{
			_toolConfigurations.Clear();
			SolbeNorelection = null;
			KeySize = null;
			IsUpperJawToothDefined = false;
			IsLowerJawToothDefined = false;
			BDKeysCanBeUsed = AppModeProperty.Value == EAppMode.CAD;
			ScansRegistered = false;
			RelevantTreatmentUpperJaw = null;
			RelevantTreatmentLowerJaw = null;
		}

		#region UJ/LJ datas
		/// <summary>
		/// Chosen by the Extract...RelatedInfo methods; the Gnathometer import points both
		/// properties at the same treatment. The private helpers below read these two properties,
		/// so they must be assigned before those helpers run.
		/// </summary>
		public JsonTreatment RelevantTreatmentUpperJaw { get; private set; }

		public JsonTreatment RelevantTreatmentLowerJaw { get; private set; }
		#endregion

		/// <summary>
		/// Registers a tool's limits for the parameter named by item.ShortName; a null item or a
		/// blank short name is ignored. The first registration for a key creates the inner map. On
		/// a later one, if this view model already has an entry, that entry's unset step, min, max
		/// and default are filled from item, and then item itself is stored for the view model.
		/// Otherwise item is stored as it is. A null instance registers the shared entry.
		/// </summary>
		internal void AddNumericParameter(NumericParameter item, ToolViewModelBase instance)
		{
			if (item == null || string.IsNullOrWhiteSpace(item.ShortName))
				return;
			ENumericParameterEnum key = item.ShortName.ToNumericParameterEnum();
			if (!_toolConfigurations.ContainsKey(key))
			{
				var dicinstance = new DictionaryWithNull<
					ToolViewModelBase,
					NumericParameter
				>();
				_toolConfigurations[key] = dicinstance;
				dicinstance[instance] = item;
			}
			else
			{
				var dicinstance = _toolConfigurations[key];
				NumericParameter p = dicinstance.ContainsKey(instance)
					? dicinstance[instance]
					: item;
				if (!p.HasStepSize)
					p.StepSize = item.StepSize;
				if (!p.HasMinValue)
					p.MinValue = item.MinValue;
				if (!p.HasMaxValue)
					p.MaxValue = item.MaxValue;
				if (!p.HasDefaultValue)
					p.DefaultValue = item.DefaultValue;
				dicinstance[instance] = item;
			}
		}

		/// <summary>
		/// Looks up limits for a tool in this order: the tool's own entry merged with the shared
		/// null-keyed entry, then the shared entry alone, then an empty NumericParameter. An
		/// unknown key also yields an empty NumericParameter, so callers never receive null.
		/// </summary>
		internal NumericParameter GetNumericParameter(
			ENumericParameterEnum key,
			ToolViewModelBase instance
		)
		{
			var p = new NumericParameter();
			if (_toolConfigurations.ContainsKey(key))
			{
				var dicinstance = _toolConfigurations[key];
				return GetNumericParameter(dicinstance, instance)
					?? GetNumericParameter(dicinstance, null)
					?? new NumericParameter();
			}
			else
				return p;
		}

		/// <summary>
		/// Maps a parameter type and jaw to the DataManager key holding its imported value, and to
		/// the CLR type that value should be parsed as. Types not listed keep the ProjectName key
		/// and int, and JointSpace also keeps int. The upper-jaw AdvancedModelAnalysis key is the
		/// one MapUpper fills from the ModelAnalysis field. If DataManager has no entry for the
		/// key, both parts come back null.
		/// </summary>
		internal (string paramvalue, Type partype) GetParameterDataFromSettings(
			EParameterType paramType,
			bool isUJ
		)
		{
			EDataManagerDataType type = EDataManagerDataType.ProjectName;
			Type partype = typeof(int);
			switch (paramType)
			{
				case EParameterType.AdvancedModelAnalysis:
					type = isUJ
						? EDataManagerDataType.AdvancedModelAnalysis
						: EDataManagerDataType.AdvancedModelAnalysis_LowerJaw;
					partype = typeof(string);
					break;
				case EParameterType.AxialOffsetOpposingAreasFineSurface:
					type = isUJ
						? EDataManagerDataType.AxialOffsetOpposingAreasFineSurface_UpperJaw
						: EDataManagerDataType.AxialOffsetOpposingAreasFineSurface_LowerJaw;
					partype = typeof(double);
					break;
				case EParameterType.AxialOffsetOpposingAreasRoughSurface:
					type = isUJ
						? EDataManagerDataType.AxialOffsetOpposingAreasRoughSurface_UpperJaw
						: EDataManagerDataType.AxialOffsetOpposingAreasRoughSurface_LowerJaw;
					partype = typeof(double);
					break;
				case EParameterType.CorrectOpposingAreasVolumetricDogLeash:
					type = isUJ
						? EDataManagerDataType.CorrectOpposingAreasVolumetricDogLeash_UpperJaw
						: EDataManagerDataType.CorrectOpposingAreasVolumetricDogLeash_LowerJaw;
					partype = typeof(double);
					break;
				case EParameterType.CustomTrayOffset:
					type = isUJ
						? EDataManagerDataType.CustomTrayOffset_UpperJaw
						: EDataManagerDataType.CustomTrayOffset_LowerJaw;
					partype = typeof(double);
					break;
				case EParameterType.FeatherEdges:
					type = isUJ
						? EDataManagerDataType.FeatherEdges_UpperJaw
						: EDataManagerDataType.FeatherEdges_LowerJaw;
					partype = typeof(double);
					break;
				case EParameterType.JointSpace:
					type = isUJ
						? EDataManagerDataType.JointSpace_UpperJaw
						: EDataManagerDataType.JointSpace_LowerJaw;
					break;
				case EParameterType.MarginLineMode:
					type = isUJ
						? EDataManagerDataType.MarginLineMode_UpperJaw
						: EDataManagerDataType.MarginLineMode_LowerJaw;
					partype = typeof(int);
					break;
				case EParameterType.Material:
					type = isUJ
						? EDataManagerDataType.Material_UpperJaw
						: EDataManagerDataType.Material_LowerJaw;
					partype = typeof(string);
					break;
				case EParameterType.MaterialProstheticGingiva:
					type = isUJ
						? EDataManagerDataType.MaterialProstheticGingiva_UpperJaw
						: EDataManagerDataType.MaterialProstheticGingiva_LowerJaw;
					partype = typeof(bool?);
					break;
				case EParameterType.MillingDiameter:
					type = isUJ
						? EDataManagerDataType.MillingDiameter_UpperJaw
						: EDataManagerDataType.MillingDiameter_LowerJaw;
					partype = typeof(double);
					break;
				default:
					break;
			}
			return DataManager.Instance.ContainsKey(type)
				? (DataManager.Instance.GetData(type), partype)
				: (null, null);
		}

		/// <summary>
		/// Builds a Parameter from the stored text according to the type chosen above. Ints and
		/// doubles are parsed with AsInt and AsFileDouble, and a missing value leaves Value null. A
		/// bool becomes 1 or 0 with range 0..1. String-typed entries such as Material, and the
		/// (null, null) no-data result, fall through to null.
		/// </summary>
		internal Parameter GetParameterFromSettings(
			EParameterType paramType,
			bool isUJ,
			ExportContext ctx
		)
		{
			(var paramvalue, var partype) = GetParameterDataFromSettings(paramType, isUJ);
			if (partype == typeof(int))
			{
				Parameter p = new(paramType) { Value = paramvalue?.AsInt() };
				return p;
			}
			else if (partype == typeof(double))
			{
				Parameter p = new(paramType) { Value = paramvalue?.AsFileDouble() };
				return p;
			}
			else if (partype == typeof(bool))
			{
				bool? b = paramvalue == null ? null : Conversions.AsBool(paramvalue);
				Parameter p = new(paramType)
				{
					Value = b == null ? default(double?) : (b.Value ? 1 : 0),
					MinValue = 0,
					MaxValue = 1
				};
				return p;
			}
			else if (partype == typeof(bool?))
			{
				// The stored value is not read in this branch: Value and both limits are pinned to
				// 2 for a monoblock export and to 1 otherwise, so the user cannot change it.
				int val = ctx.ExportMonoblock ? 2 : 1;
				Parameter p = new(paramType)
				{
					Value = val,
					MinValue = val,
					MaxValue = val
				};
				return p;
			}
			else
				return null;
		}

		/// <summary>
		/// Reads a numeric field straight from the relevant treatment rather than from DataManager.
		/// With isUpperJaw null, the upper treatment is preferred and the lower one is used only
		/// when the upper is unset. Numbers missing from a found field become NaN. With no
		/// treatment at all, nothing is searched and null is returned after logging.
		/// </summary>
		internal Parameter GetNumericParameterDirectlyFromProject(
			EParameterType paramType,
			bool? isUpperJaw
		)
		{
			Parameter p = null;
			string shortname = paramType.ToString();

			JsonTreatment tr = null;
			if (isUpperJaw.HasValue)
				tr = isUpperJaw.Value ? RelevantTreatmentUpperJaw : RelevantTreatmentLowerJaw;
			else
				tr = RelevantTreatmentUpperJaw ?? RelevantTreatmentLowerJaw;

			if (tr != null)
			{
				// Matches by the enum's name ignoring case; for example, MillingDiameter matches a
				// field named "millingdiameter".
				JsonNumericField nf = tr.NumericFields.FirstOrDefault(p =>
					p.ShortName.Equals(shortname, StringComparison.OrdinalIgnoreCase)
				);
				if (nf != null)
				{
					p = new(paramType)
					{
						ShortName = shortname,
						Value = nf.Value ?? double.NaN,
						StepSize = nf.StepSize ?? double.NaN,
						MaxValue = nf.MaxValue ?? double.NaN,
						MinValue = nf.MinValue ?? double.NaN
					};
				}
				if (p == null)
				{
					// This fallback runs only when a treatment exists but lacks the field. It
					// searches the default CAD worktype configuration for the current app mode by
					// the same short name. A null configuration leaves nfi null.
					LoadedWorktypeConfiguration loadedConfiguration =
						WorktypeConfigDataService.GetDefaultCADWorktype(AppModeProperty.Value);
					NumericField nfi =
						loadedConfiguration == null
							? null
							: loadedConfiguration
								.Configuration.Value.GetNumericFields()
								.FirstOrDefault(p =>
									p.ShortName.Equals(shortname, StringComparison.OrdinalIgnoreCase)
								);

					if (nfi != null)
					{
						p = new(paramType)
						{
							ShortName = shortname,
							Value = nfi?.Value ?? double.NaN,
							StepSize = nfi?.StepSize ?? double.NaN,
							MaxValue = nfi?.MaxValue ?? double.NaN,
							MinValue = nfi?.MinValue ?? double.NaN
						};
					}
				}
			}
			// Null here means that neither source had the field or that there was no relevant
			// treatment; the caller gets null after the log line.
			if (p == null)
			{
				RunningLog.Instance.WriteLine(
					$"Parameter '{paramType.ToString()}' can not be found!"
				);
			}
			return p;
		}

		/// <summary>
		/// Returns null when the view model has no entry. Without a shared null-keyed entry, the
		/// tool's entry is returned as stored. Otherwise a new NumericParameter is built field by
		/// field and written back over the tool's entry, so later lookups get the merged object.
		/// For example, a tool entry with only MinValue 0.5, merged with a shared entry of step
		/// 0.1, min 0 and max 2, gives step 0.1, min 0.5 and max 2.
		/// </summary>
		private NumericParameter GetNumericParameter(
			DictionaryWithNull<ToolViewModelBase, NumericParameter> dic,
			ToolViewModelBase instance
		)
		{
			NumericParameter? p = null;
			if (dic.ContainsKey(instance))
			{
				var b = dic[instance];
				if (!dic.ContainsKey(null))
				{
					return b;
				}
				else
				{
					// c is the instance's own entry and b the shared null-keyed entry, so each field
					// resolves to the instance's own value whenever that value is present.
					var c = b;
					b = dic[null];
					p = new NumericParameter();
					p.StepSize = c.HasStepSize ? c.StepSize : b.StepSize;
					p.MinValue = c.HasMinValue ? c.MinValue : b.MinValue;
					p.MaxValue = c.HasMaxValue ? c.MaxValue : b.MaxValue;
					p.DefaultValue = c.HasDefaultValue ? c.DefaultValue : b.DefaultValue;
					dic[instance] = p;
				}
			}
			return p;
		}

		/// <summary>
		/// Gate shared by the three imports. All of them pass supportMultiDie false, so any
		/// multi-die project is rejected with a log line naming the current app mode. A project
		/// with null WorkObjects is also rejected, and a null project fails without a log line.
		/// </summary>
		private bool IsProjectBasicCheckOk(ProjectFile dentalProject, bool supportMultiDie)
		{
			if (dentalProject == null)
				return false;

			//
			// dont support multi die projects
			//
			if (dentalProject.IsMultiDie.Value && !supportMultiDie)
			{
				RunningLog.Instance.WriteLine(
					$"Multi die projects are not supported for the {AppModeProperty.Value.ToString()} module!"
				);
				return false;
			}
			if (dentalProject.WorkObjects == null)
			{
				RunningLog.Instance.WriteLine("No treatments were found for the given project!");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Imports Talritix (Zan/BDS) settings once per session. After a successful run,
		/// "importeddataonce" blocks re-import. A failed run resets DataManager in the finally
		/// block, so no partial state is kept.
		/// </summary>
		internal async Task ExtractTalritixRelatedInfo(ProjectFile dentalProject)
		{
			// Both a previous successful import and a failed basic check return here, before the
			// try block, so the reset in finally does not run for them.
			if (
				DataManager.Instance.GetConditionValue("importeddataonce")
				|| !IsProjectBasicCheckOk(dentalProject, false)
			)
				return;

			// Stays false on every early return below, so the finally block resets DataManager for
			// each of them. It becomes true only once a relevant treatment is found.
			bool importWentOk = false;
			try
			{
				//
				// process information regarding BDS and Zan worktypes
				//
				string zanShortName = Dental.Utils.Resources.GetString("ZanWorktypeShortname");
				// new format
				string bdsShortName = Dental.Utils.Resources.GetString("BDSWorktypeShortname");
				string bdsOldShortName =
					Dental.Utils.Resources.GetString("OldBDSWorktypeShortname");
				// the old format
				string bdsOldShortName2 =
					Dental.Utils.Resources.GetString("OldBDSWorktypeShortname2");
				// the very old format
				string bdsOldShortName3 =
					Dental.Utils.Resources.GetString("OldBDSWorktypeShortname3");
				string antagonistShortname =
					Dental.Utils.Resources.GetString("AntagonistWorktypeShortname");

				StringComparison worktypeShortNameCmp = StringComparison.OrdinalIgnoreCase;
				// A work object qualifies when any of its treatments has one of those worktypes.
				// Antagonist work objects are collected the same way but are only counted.
				JsonWorkObject[] cbRelatedWorktypes = dentalProject
					.WorkObjects.Where(w =>
						w.Treatments.FirstOrDefault(t =>
							t.WorkType.ShortName.Equals(zanShortName, worktypeShortNameCmp)
							|| t.WorkType.ShortName.Equals(bdsShortName, worktypeShortNameCmp)
							|| t.WorkType.ShortName.Equals(bdsOldShortName, worktypeShortNameCmp)
							|| t.WorkType.ShortName.Equals(bdsOldShortName2, worktypeShortNameCmp)
							|| t.WorkType.ShortName.Equals(bdsOldShortName3, worktypeShortNameCmp)
						) != null
					)
					.ToArray();
				JsonWorkObject[] antagonistWorktypes = dentalProject
					.WorkObjects.Where(w =>
						w.Treatments.FirstOrDefault(t =>
							t.WorkType.ShortName.Equals(antagonistShortname, worktypeShortNameCmp)
						) != null
					)
					.ToArray();
				if (!cbRelatedWorktypes.Any())
				{
					RunningLog.Instance.WriteLine("No Talritix related worktype was found!");
					return;
				}

				// Valid layouts are a single TwoSidedApplyHalf object with no antagonist, which
				// covers both jaws, or exactly two objects counting antagonists, such as 2
				// Talritix + 0 antagonists or 1 Talritix + 1 antagonist. Only the first object's
				// apply type decides which rule applies.
				int worktypeCount = cbRelatedWorktypes.Length;
				int antagCount = antagonistWorktypes.Length;
				bool isOneJawOnly = worktypeCount == 1;
				if (cbRelatedWorktypes.First().ApplyType == JsonApplyType.TwoSidedApplyHalf)
				{
					isOneJawOnly = false;
					if (worktypeCount != 1 || antagCount != 0)
					{
						RunningLog.Instance.WriteLine("Not valid project configuration 1!");
						return;
					}
				}
				else
				{
					isOneJawOnly = worktypeCount == 1;
					if (worktypeCount + antagCount != 2)
					{
						// For example, 1 Talritix + 0 antagonists shows the missing-antagonist
						// dialog, while 2 + 1, 1 + 2 or 3 + 0 show the general dialog. Both paths
						// return, so finally resets DataManager.
						if (!isOneJawOnly || antagCount != 0)
						{
							await MessageBox.ShowOkAsync(
								Resources.GetString("Warning"),
								Resources.GetString("ProjectContentIssue_GeneralIssue_Text"),
								new DialogID(2)
							);
							RunningLog.Instance.WriteLine("Not valid project configuration 3!");
							return;
						}
						else
						{
							await MessageBox.ShowOkAsync(
								Resources.GetString("Warning"),
								Resources.GetString("ProjectContentIssue_MissingAntagonist_Text"),
								new DialogID(1)
							);
							RunningLog.Instance.WriteLine("Not valid project configuration 2!");
							return;
						}
					}
				}

				// A TwoSidedApplyHalf object serves both jaws, so in that layout cbWoUj and cbWoLj
				// are the same object and both relevant treatments end up the same.
				JsonWorkObject cbWoUj = cbRelatedWorktypes.FirstOrDefault(o =>
					o.ApplyType == JsonApplyType.TwoSidedApplyHalf
					|| o.ApplyType == JsonApplyType.UpperJaw
				);
				JsonWorkObject cbWoLj = cbRelatedWorktypes.FirstOrDefault(o =>
					o.ApplyType == JsonApplyType.TwoSidedApplyHalf
					|| o.ApplyType == JsonApplyType.LowerJaw
				);

				// Every matching treatment of the jaw is kept for the copy loops below, but only
				// the first one becomes the relevant treatment.
				List<JsonTreatment> upperJawTreatments = cbWoUj
					?.Treatments?.Where(o =>
						o.WorkType.ShortName.Equals(zanShortName, worktypeShortNameCmp)
						|| o.WorkType.ShortName.Equals(bdsShortName, worktypeShortNameCmp)
						|| o.WorkType.ShortName.Equals(bdsOldShortName, worktypeShortNameCmp)
						|| o.WorkType.ShortName.Equals(bdsOldShortName2, worktypeShortNameCmp)
						|| o.WorkType.ShortName.Equals(bdsOldShortName3, worktypeShortNameCmp)
					)
					.ToList();
				List<JsonTreatment> lowerJawTreatments = cbWoLj
					?.Treatments?.Where(o =>
						o.WorkType.ShortName.Equals(zanShortName, worktypeShortNameCmp)
						|| o.WorkType.ShortName.Equals(bdsShortName, worktypeShortNameCmp)
						|| o.WorkType.ShortName.Equals(bdsOldShortName, worktypeShortNameCmp)
						|| o.WorkType.ShortName.Equals(bdsOldShortName2, worktypeShortNameCmp)
						|| o.WorkType.ShortName.Equals(bdsOldShortName3, worktypeShortNameCmp)
					)
					.ToList();
				RelevantTreatmentUpperJaw = upperJawTreatments?.FirstOrDefault();
				RelevantTreatmentLowerJaw = lowerJawTreatments?.FirstOrDefault();
				if (RelevantTreatmentUpperJaw == null && RelevantTreatmentLowerJaw == null)
				{
					RunningLog.Instance.WriteLine(
						"No valid workobjects were found, this should not happen!"
					);
					return;
				}
				// From here on the run counts as successful: the finally block sets
				// importeddataonce even if a later step throws.
				importWentOk = true;
				// This is the only place the import clears BDKeysCanBeUsed; in every other case it
				// keeps the value that the constructor or Clean derived from the app mode.
				if (
					(
						RelevantTreatmentLowerJaw != null
						&& RelevantTreatmentLowerJaw.WorkType.ShortName == zanShortName
					)
					|| (
						RelevantTreatmentUpperJaw != null
						&& RelevantTreatmentUpperJaw.WorkType.ShortName == zanShortName
					)
				)
				{
					// bd keys can be used only for bds and cut worktypes
					BDKeysCanBeUsed = false;
				}

				// Must come after both relevant treatments are assigned, because
				// AddScansRegisteredInfo reads them.
				AddScansRegisteredInfo();

				// The antagonist flags mark the jaw that has no Talritix treatment in a one-jaw
				// project. For example, an upper Talritix object plus an antagonist gives
				// antagonistlowerjaw true and antagonistupperjaw false. A two-jaw or half-apply
				// project sets both flags false.
				DataManager.Instance.SetConditionField(
					"antagonistlowerjaw",
					isOneJawOnly ? RelevantTreatmentLowerJaw == null : false
				);
				DataManager.Instance.SetConditionField(
					"antagonistupperjaw",
					isOneJawOnly ? RelevantTreatmentUpperJaw == null : false
				);
				// The order matters: the Talritix step reads "antagonistupperjaw", which is set
				// just above.
				await AddTalritixSpecificParametersToDataManager(isOneJawOnly);
				// With isOneJawOnly false, this helper pairs the boolean fields of both relevant
				// treatments by name.
				await AddBooleanParametersToDataManager(isOneJawOnly);
				// The material short name is copied first. Then come the boolean,
				// numeric-enumerative, numeric, text and material-property fields whose names
				// MapUpper knows; unknown names are skipped.
				if (upperJawTreatments != null)
				{
					foreach (var treatment in upperJawTreatments)
					{
						DataManager.Instance.AddData(
							EDataManagerDataType.Material_UpperJaw,
							treatment.Material?.ShortName
						);

						foreach (var bParam in treatment.BooleanFields)
						{
							if (MapUpper(bParam.ShortName, out EDataManagerDataType type))
								DataManager.Instance.AddData(type, bParam.Value);
						}

						foreach (var numEnumParam in treatment.NumericEnumerativeFields)
						{
							if (MapUpper(numEnumParam.ShortName, out EDataManagerDataType type))
								DataManager.Instance.AddData(type, numEnumParam.Value);
						}

						foreach (var numParam in treatment.NumericFields)
						{
							if (MapUpper(numParam.ShortName, out EDataManagerDataType type))
								DataManager.Instance.AddData(type, numParam.Value);
						}
						foreach (var txtParam in treatment.TextFields)
						{
							if (MapUpper(txtParam.ShortName, out EDataManagerDataType type))
								DataManager.Instance.AddData(type, txtParam.Value);
						}
						foreach (var matParam in treatment.Material.MaterialProperties)
						{
							if (MapUpper(matParam.ShortName, out EDataManagerDataType type))
								DataManager.Instance.AddData(type, matParam.Value);
						}
					}
				}
				// Same copying for the lower jaw through MapLower, which has no ModelAnalysis
				// entry, so that field is never copied from lower-jaw treatments.
				if (lowerJawTreatments != null)
				{
					foreach (var treatment in lowerJawTreatments)
					{
						DataManager.Instance.AddData(
							EDataManagerDataType.Material_LowerJaw,
							treatment.Material?.ShortName
						);

						foreach (var bParam in treatment.BooleanFields)
						{
							if (MapLower(bParam.ShortName, out EDataManagerDataType type))
								DataManager.Instance.AddData(type, bParam.Value);
						}

						foreach (var numEnumParam in treatment.NumericEnumerativeFields)
						{
							if (MapLower(numEnumParam.ShortName, out EDataManagerDataType type))
								DataManager.Instance.AddData(type, numEnumParam.Value);
						}

						foreach (var numParam in treatment.NumericFields)
						{
							if (MapLower(numParam.ShortName, out EDataManagerDataType type))
								DataManager.Instance.AddData(type, numParam.Value);
						}
						foreach (var txtParam in treatment.TextFields)
						{
							if (MapLower(txtParam.ShortName, out EDataManagerDataType type))
								DataManager.Instance.AddData(type, txtParam.Value);
						}
						foreach (var matParam in treatment.Material.MaterialProperties)
						{
							if (MapLower(matParam.ShortName, out EDataManagerDataType type))
								DataManager.Instance.AddData(type, matParam.Value);
						}
					}
				}
			}
			finally
			{
				if (!importWentOk)
				{
					DataManager.Instance.ResetToDefaults();
				}
				else
				{
					DataManager.Instance.SetConditionField(
						"importeddataonce",
						true
					);
				}
			}
		}

		/// <summary>
		/// Translates a treatment field short name, ignoring case, to the upper-jaw DataManager
		/// key. FunctionalImpression maps to one key that MapLower shares, and ModelAnalysis maps
		/// to AdvancedModelAnalysis only here. An unknown name returns false with ProjectName as a
		/// placeholder, which every caller in this class ignores when the result is false.
		/// </summary>
		private bool MapUpper(string name, out EDataManagerDataType t)
		{
			StringComparison cmp = StringComparison.OrdinalIgnoreCase;
			if (string.Equals(name, "FunctionalImpression", cmp))
			{
				t = EDataManagerDataType.FunctionalImpression;
				return true;
			}
			else if (string.Equals(name, "Undercuts_Undercut", cmp))
			{
				t = EDataManagerDataType.Undercuts_Undercut_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "Undercuts_Angle", cmp))
			{
				t = EDataManagerDataType.Undercuts_Angle_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "Undercuts_Offset", cmp))
			{
				t = EDataManagerDataType.Undercuts_Offset_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "Undercuts_Smoothing", cmp))
			{
				t = EDataManagerDataType.Undercuts_Smoothing_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "MaterialMinimumThickness", cmp))
			{
				t = EDataManagerDataType.MinBaseThickness_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "MillingDiameter", cmp))
			{
				t = EDataManagerDataType.MillingDiameter_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseBottomMorphologicalClosureRadius", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseBottomMorphologicalClosureRadius_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "SituScan", cmp))
			{
				t = EDataManagerDataType.SituScan_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseThickness", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseThickness_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseCervicalThickness", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseCervicalThickness_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseMinThicknessUnderTeeth", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseMinThicknessUnderTeeth_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseToothPocketOffsetAnterior", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseToothPocketOffsetAnterior_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseToothPocketOffset", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseToothPocketOffset_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseMillingMachineAxes", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseMillingMachineAxes_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseToothPocketMode", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseToothPocketMode_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "PreparationType", cmp))
			{
				t = EDataManagerDataType.PreparationType_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticMonoblockMode", cmp))
			{
				t = EDataManagerDataType.ProstheticMonoblockMode_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "MaterialProstheticGingiva", cmp))
			{
				t = EDataManagerDataType.MaterialProstheticGingiva_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "MaterialProstheticMonoblock", cmp))
			{
				t = EDataManagerDataType.MaterialProstheticMonoblock_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "MaterialProstheticTooth", cmp))
			{
				t = EDataManagerDataType.MaterialProstheticTooth_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "Color", cmp))
			{
				t = EDataManagerDataType.Color_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "CustomTrayOffset", cmp))
			{
				t = EDataManagerDataType.CustomTrayOffset_UpperJaw;
				return true;
			}
			else if (string.Equals(name, "ModelAnalysis", cmp))
			{
				t = EDataManagerDataType.AdvancedModelAnalysis;
				return true;
			}
			t = EDataManagerDataType.ProjectName;
			return false;
		}

		/// <summary>
		/// Lower-jaw counterpart of MapUpper with the same names, except ModelAnalysis, which
		/// returns false here.
		/// </summary>
		private bool MapLower(string name, out EDataManagerDataType t)
		{
			StringComparison cmp = StringComparison.OrdinalIgnoreCase;
			if (string.Equals(name, "FunctionalImpression", cmp))
			{
				t = EDataManagerDataType.FunctionalImpression;
				return true;
			}
			else if (string.Equals(name, "Undercuts_Undercut", cmp))
			{
				t = EDataManagerDataType.Undercuts_Undercut_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "Undercuts_Angle", cmp))
			{
				t = EDataManagerDataType.Undercuts_Angle_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "Undercuts_Offset", cmp))
			{
				t = EDataManagerDataType.Undercuts_Offset_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "Undercuts_Smoothing", cmp))
			{
				t = EDataManagerDataType.Undercuts_Smoothing_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "MaterialMinimumThickness", cmp))
			{
				t = EDataManagerDataType.MinBaseThickness_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "MillingDiameter", cmp))
			{
				t = EDataManagerDataType.MillingDiameter_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseBottomMorphologicalClosureRadius", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseBottomMorphologicalClosureRadius_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "SituScan", cmp))
			{
				t = EDataManagerDataType.SituScan_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseThickness", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseThickness_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseCervicalThickness", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseCervicalThickness_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseMinThicknessUnderTeeth", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseMinThicknessUnderTeeth_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseToothPocketOffsetAnterior", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseToothPocketOffsetAnterior_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseToothPocketOffset", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseToothPocketOffset_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseMillingMachineAxes", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseMillingMachineAxes_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticBaseToothPocketMode", cmp))
			{
				t = EDataManagerDataType.ProstheticBaseToothPocketMode_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "PreparationType", cmp))
			{
				t = EDataManagerDataType.PreparationType_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "ProstheticMonoblockMode", cmp))
			{
				t = EDataManagerDataType.ProstheticMonoblockMode_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "MaterialProstheticGingiva", cmp))
			{
				t = EDataManagerDataType.MaterialProstheticGingiva_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "MaterialProstheticMonoblock", cmp))
			{
				t = EDataManagerDataType.MaterialProstheticMonoblock_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "MaterialProstheticTooth", cmp))
			{
				t = EDataManagerDataType.MaterialProstheticTooth_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "Color", cmp))
			{
				t = EDataManagerDataType.Color_LowerJaw;
				return true;
			}
			else if (string.Equals(name, "CustomTrayOffset", cmp))
			{
				t = EDataManagerDataType.CustomTrayOffset_LowerJaw;
				return true;
			}
			t = EDataManagerDataType.ProjectName;
			return false;
		}

		/// <summary>
		/// Reads an imported value for one jaw by field short name. It returns true only when the
		/// name maps and the stored text is non-empty. A mapped name with empty data returns false
		/// but still hands back the stored text, while an unknown name gives null.
		/// </summary>
		public bool GetData(string name, bool isUpper, out string data)
		{
			if (isUpper)
			{
				if (MapUpper(name, out EDataManagerDataType type))
				{
					data = DataManager.Instance.GetData(type);
					return string.IsNullOrEmpty(data) == false;
				}
			}
			else
			{
				if (MapLower(name, out EDataManagerDataType type))
				{
					data = DataManager.Instance.GetData(type);
					return string.IsNullOrEmpty(data) == false;
				}
			}
			data = null;
			return false;
		}

		/// <summary>
		/// Writes a value under the jaw's key for a known field name. It returns true whenever the
		/// name maps, whatever the value, including null, and returns false without writing for an
		/// unknown name.
		/// </summary>
		public bool SetData(string name, bool isUpper, string data)
		{
			if (isUpper)
			{
				if (MapUpper(name, out EDataManagerDataType type))
				{
					DataManager.Instance.AddData(type, data);
					return true;
				}
			}
			else
			{
				if (MapLower(name, out EDataManagerDataType type))
				{
					DataManager.Instance.AddData(type, data);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same mapping and return rules as the string overload; only the value type passed to
		/// DataManager.AddData differs, here and in the int? and bool? overloads.
		/// </summary>
		public bool SetData(string name, bool isUpper, double? data)
		{
			if (isUpper)
			{
				if (MapUpper(name, out EDataManagerDataType type))
				{
					DataManager.Instance.AddData(type, data);
					return true;
				}
			}
			else
			{
				if (MapLower(name, out EDataManagerDataType type))
				{
					DataManager.Instance.AddData(type, data);
					return true;
				}
			}
			return false;
		}

		public bool SetData(string name, bool isUpper, int? data)
		{
			if (isUpper)
			{
				if (MapUpper(name, out EDataManagerDataType type))
				{
					DataManager.Instance.AddData(type, data);
					return true;
				}
			}
			else
			{
				if (MapLower(name, out EDataManagerDataType type))
				{
					DataManager.Instance.AddData(type, data);
					return true;
				}
			}
			return false;
		}
		
		public bool SetData(string name, bool isUpper, bool? data)
		{
			if (isUpper)
			{
				if (MapUpper(name, out EDataManagerDataType type))
				{
					DataManager.Instance.AddData(type, data);
					return true;
				}
			}
			else
			{
				if (MapLower(name, out EDataManagerDataType type))
				{
					DataManager.Instance.AddData(type, data);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Imports a Gnathometer project. Exactly one work object must carry a current or old
		/// Gnathometer treatment, and its first such treatment becomes the relevant treatment for
		/// both jaws, whatever the object's apply type. Antagonist flags and the Talritix-specific
		/// values are not touched.
		/// </summary>
		internal async Task ExtractGnathometerRelatedInfo(ProjectFile dentalProject)
		{
			if (
				DataManager.Instance.GetConditionValue("importeddataonce")
				|| !IsProjectBasicCheckOk(dentalProject, false)
			)
				return;
			bool importWentOk = false;
			try
			{
				//
				// process information regarding Gnato
				//
				string gnatoShortName = Resources.GetString("GNAWorktypeShortname");
				string gnatoOldShortName = Resources.GetString("OldGNAWorktypeShortname");
				StringComparison worktypeShortNameCmp = StringComparison.OrdinalIgnoreCase;
				JsonWorkObject[] gnatoRelatedWorktypes = dentalProject
					.WorkObjects.Where(w =>
						w.Treatments.FirstOrDefault(t =>
							t.WorkType.ShortName.Equals(gnatoShortName, worktypeShortNameCmp)
							|| t.WorkType.ShortName.Equals(gnatoOldShortName, worktypeShortNameCmp)
						) != null
					)
					.ToArray();
				// Zero matches, or two or more, log and return inside try, so finally resets
				// DataManager.
				if (gnatoRelatedWorktypes.Count() != 1)
				{
					// cannot deal with multiple worktypes
					RunningLog.Instance.WriteLine(
						"No Gnathometer related worktype was found (or more than 1 such worktype was found)!"
					);
					return;
				}
				// this could come either from UJ or LJ WO
				RelevantTreatmentLowerJaw = RelevantTreatmentUpperJaw = gnatoRelatedWorktypes
					.FirstOrDefault()
					?.Treatments?.Where(o =>
						o.WorkType.ShortName.Equals(gnatoShortName, worktypeShortNameCmp)
						|| o.WorkType.ShortName.Equals(gnatoOldShortName, worktypeShortNameCmp)
					)
					.FirstOrDefault();
				// Checking the upper property covers both, because both hold the same treatment.
				if (RelevantTreatmentUpperJaw == null)
				{
					RunningLog.Instance.WriteLine(
						"No valid worktype was found, this should not happen!"
					);
					return;
				}
				importWentOk = true;

				// With both jaws pointing at the same treatment, the functional impression values
				// always agree, so the info flag ends true. The boolean helper then compares each
				// field with the first field of the same name in that same treatment, so when
				// names are unique every non-null value is pushed.
				AddFunctionalImpressionInfo(false);
				AddScansRegisteredInfo();
				await AddBooleanParametersToDataManager(false);
			}
			finally
			{
				if (!importWentOk)
				{
					DataManager.Instance.ResetToDefaults();
				}
				else
				{
					DataManager.Instance.SetConditionField(
						"importeddataonce",
						true
					);
				}
			}
		}

		/// <summary>
		/// Imports a custom tray project. It needs one or two work objects with a current or old
		/// CUT treatment, and when there are two, no antagonist is allowed; a single CUT object is
		/// accepted with any number of antagonists. Only the UpperJaw and LowerJaw apply types pick
		/// the relevant treatments.
		/// </summary>
		internal async Task ExtractCustomTrayRelatedInfo(ProjectFile dentalProject)
		{
			if (
				DataManager.Instance.GetConditionValue("importeddataonce")
				|| !IsProjectBasicCheckOk(dentalProject, false)
			)
				return;
			bool importWentOk = false;
			try
			{
				string cutShortName = Resources.GetString("CUTWorktypeShortname");
				string cutOldShortName = Resources.GetString("OldCUTWorktypeShortname");
				string antagonistShortname = Resources.GetString("AntagonistWorktypeShortname");
				StringComparison worktypeShortNameCmp = StringComparison.OrdinalIgnoreCase;
				JsonWorkObject[] cbRelatedWorktypes = dentalProject
					.WorkObjects.Where(w =>
						w.Treatments.FirstOrDefault(t =>
							t.WorkType.ShortName.Equals(cutShortName, worktypeShortNameCmp)
							|| t.WorkType.ShortName.Equals(cutOldShortName, worktypeShortNameCmp)
						) != null
					)
					.ToArray();
				JsonWorkObject[] antagonistWorktypes = dentalProject
					.WorkObjects.Where(w =>
						w.Treatments.FirstOrDefault(t =>
							t.WorkType.ShortName.Equals(antagonistShortname, worktypeShortNameCmp)
						) != null
					)
					.ToArray();
				int worktypeCount = cbRelatedWorktypes.Count();
				int antagCount = antagonistWorktypes.Count();
				// For example, 0 or 3 CUT objects log and return, and 2 CUT objects plus 1
				// antagonist show the general dialog.
				if (!(worktypeCount >= 1 && worktypeCount <= 2))
				{
					RunningLog.Instance.WriteLine(
						"Invalid number of Custom tray related worktype was found!"
					);
					return;
				}
				bool isOneJawOnly = worktypeCount == 1;
				if (!isOneJawOnly && antagCount != 0)
				{
					await MessageBox.ShowOkAsync(
						Resources.GetString("Warning"),
						Resources.GetString("ProjectContentIssue_GeneralIssue_Text"),
						new DialogID(0)
					);
					RunningLog.Instance.WriteLine("Not valid project configuration 2!");
					return;
				}

				JsonWorkObject cbWoUj = cbRelatedWorktypes.FirstOrDefault(o =>
					o.ApplyType == JsonApplyType.UpperJaw
				);
				JsonWorkObject cbWoLj = cbRelatedWorktypes.FirstOrDefault(o =>
					o.ApplyType == JsonApplyType.LowerJaw
				);
				RelevantTreatmentUpperJaw = cbWoUj
					?.Treatments?.Where(o =>
						o.WorkType.ShortName.Equals(cutShortName, worktypeShortNameCmp)
						|| o.WorkType.ShortName.Equals(cutOldShortName, worktypeShortNameCmp)
					)
					.FirstOrDefault();
				RelevantTreatmentLowerJaw = cbWoLj
					?.Treatments?.Where(o =>
						o.WorkType.ShortName.Equals(cutShortName, worktypeShortNameCmp)
						|| o.WorkType.ShortName.Equals(cutOldShortName, worktypeShortNameCmp)
					)
					.FirstOrDefault();

				// An object with another apply type, such as TwoSidedApplyHalf, is never picked,
				// which can leave both treatments null and end the import here.
				if (RelevantTreatmentUpperJaw == null && RelevantTreatmentLowerJaw == null)
				{
					RunningLog.Instance.WriteLine(
						"No valid workobjects were found, this should not happen!"
					);
					return;
				}
				importWentOk = true;

				// Unlike the Talritix import, the antagonist flags come from the apply type of the
				// antagonist work objects.
				DataManager.Instance.SetConditionField(
					"antagonistupperjaw",
					antagonistWorktypes.Any(o => o.ApplyType == JsonApplyType.UpperJaw)
				);
				DataManager.Instance.SetConditionField(
					"antagonistlowerjaw",
					antagonistWorktypes.Any(o => o.ApplyType == JsonApplyType.LowerJaw)
				);

				// isOneJawOnly makes the functional impression and boolean helpers take values
				// from a single treatment instead of comparing the two jaws.
				AddFunctionalImpressionInfo(isOneJawOnly);
				AddScansRegisteredInfo();
				await AddBooleanParametersToDataManager(isOneJawOnly);
			}
			finally
			{
				if (!importWentOk)
				{
					DataManager.Instance.ResetToDefaults();
				}
				else
				{
					DataManager.Instance.SetConditionField(
						"importeddataonce",
						true
					);
				}
			}
		}

		/// <summary>
		/// Shows a warning dialog with the given text, awaits it, and then writes the separate log
		/// text. Every upper/lower conflict in the Talritix and boolean helpers is reported through
		/// this method.
		/// </summary>
		private static async Task ReportParameterInconsistency(string message, string logText)
		{
			await MessageBox.ShowOkAsync(
				Resources.GetString("Warning"),
				message,
				new DialogID(0)
			);
			RunningLog.Instance.WriteLine(logText);
		}

		/// <summary>
		/// Returns the jaw's functional impression setting, or null when that jaw has no treatment
		/// or neither field is present. The text field, named from resources, wins over the boolean
		/// field. Text equal to "Impression", ignoring case, means true, and any other text means
		/// false.
		/// </summary>
		private bool? GetFunctionalImpressionParamValue(bool isUpperJaw)
		{
			string FunctionalImpressionTextParameterShortname = Resources.GetString(
				"FunctionalImpressionParameterShortname"
			);
			string FunctionalImpressionParameterShortname = "FunctionalImpression";

			JsonTreatment tr = isUpperJaw
				? RelevantTreatmentUpperJaw
				: RelevantTreatmentLowerJaw;

			bool? functionalImpression = null;
			JsonTextField fjaw = tr?.TextFields.FirstOrDefault(b =>
				b.ShortName.Equals(
					FunctionalImpressionTextParameterShortname,
					StringComparison.OrdinalIgnoreCase
				)
			);
			if (fjaw != null)
				functionalImpression = string.Equals(
					fjaw.Value,
					"Impression",
					StringComparison.OrdinalIgnoreCase
				);
			else
				functionalImpression = tr?.BooleanFields.FirstOrDefault(b =>
					b.ShortName.Equals(
						FunctionalImpressionParameterShortname,
						StringComparison.OrdinalIgnoreCase
					)
				)?.Value;
			return functionalImpression;
		}

		/// <summary>
		/// The upper value wins; the lower value is used only when the upper is null, and with both
		/// null the "functionalimpression" condition is left unchanged. Outside one-jaw mode, any
		/// difference, including set versus unset, marks the project info as inconsistent. For
		/// example, upper true with lower null and unimax false gives functionalimpression true and
		/// the info flag false.
		/// </summary>
		private void AddFunctionalImpressionInfo(bool unimax)
		{
			bool? upper = GetFunctionalImpressionParamValue(true);
			bool? lower = GetFunctionalImpressionParamValue(false);
			if (upper != null)
				DataManager.Instance.SetConditionField(
					"functionalimpression",
					upper.Value
				);
			else if (lower != null)
				DataManager.Instance.SetConditionField(
					"functionalimpression",
					lower.Value
				);
			if (!unimax && upper != lower)
			{
				DataManager.Instance.SetConditionField(
					"isfunctionalimpressioninfoindentalproject",
					false
				);
			}
			else
			{
				DataManager.Instance.SetConditionField(
					"isfunctionalimpressioninfoindentalproject",
					true
				);
			}
		}

		/// <summary>
		/// Decides ScansRegistered in this order: both text fields present, so both must read
		/// "Registered"; else both booleans present, so both must be true; else the first single
		/// field found among lower text, lower boolean, upper text and upper boolean. With no field
		/// at all it stays false. For example, upper text "Registered" with only a lower boolean
		/// true gives true from that lower boolean.
		/// </summary>
		private void AddScansRegisteredInfo()
		{
			string ScansRegisteredTextParameterShortname = "ScansRegisteredTextParam";
			JsonTextField uJaw = RelevantTreatmentUpperJaw?.TextFields.FirstOrDefault(b =>
				b.ShortName.Equals(
					ScansRegisteredTextParameterShortname,
					StringComparison.OrdinalIgnoreCase
				)
			);
			JsonTextField lJaw = RelevantTreatmentLowerJaw?.TextFields.FirstOrDefault(b =>
				b.ShortName.Equals(
					ScansRegisteredTextParameterShortname,
					StringComparison.OrdinalIgnoreCase
				)
			);
			string ScansRegisteredParameterShortname = "ScansRegistered";
			JsonBooleanField uBoolParam =
				RelevantTreatmentUpperJaw?.BooleanFields.FirstOrDefault(b =>
					b.ShortName.Equals(
						ScansRegisteredParameterShortname,
						StringComparison.OrdinalIgnoreCase
					)
				);
			JsonBooleanField lBoolParam =
				RelevantTreatmentLowerJaw?.BooleanFields.FirstOrDefault(b =>
					b.ShortName.Equals(
						ScansRegisteredParameterShortname,
						StringComparison.OrdinalIgnoreCase
					)
				);
			ScansRegistered = false;
			if (uJaw != null && lJaw != null)
				ScansRegistered = string.Equals(lJaw.Value, "Registered", StringComparison.OrdinalIgnoreCase)
				&& string.Equals(uJaw.Value, "Registered", StringComparison.OrdinalIgnoreCase);
			else
			{
				if (uBoolParam != null && lBoolParam != null)
					ScansRegistered = lBoolParam.Value == true && uBoolParam.Value == true;
				else
				{
					if (lJaw != null)
						ScansRegistered = string.Equals(lJaw.Value, "Registered", StringComparison.OrdinalIgnoreCase);
					else if (lBoolParam != null)
						ScansRegistered = lBoolParam.Value == true;
					else if (uJaw != null)
						ScansRegistered = string.Equals(uJaw.Value, "Registered", StringComparison.OrdinalIgnoreCase);
					else if (uBoolParam != null)
						ScansRegistered = uBoolParam.Value == true;
				}
			}
		}

		/// <summary>
		/// Applies values that only the Talritix import uses: the correction area method, the
		/// functional impression conditions, the BD key size and the SolbeNorelection combination.
		/// It must run after the antagonist conditions are set.
		/// </summary>
		private async Task AddTalritixSpecificParametersToDataManager(bool unimax)
		{
			// An upper antagonist selects the TIF correction area method; otherwise
			// CorrectionAreaMethod keeps whatever value it had.
			if (DataManager.Instance.GetConditionValue("antagonistupperjaw"))
				DataManager.Instance.CorrectionAreaMethod = DataManager.eCorrectionAreaMethod.TIF;
			AddFunctionalImpressionInfo(unimax);
			//
			// set bd key size and teethmaster stuff
			//
			string keySize = string.Empty;
			JsonMaterialProperty uKey = RelevantTreatmentUpperJaw?.Material.MaterialProperties.FirstOrDefault(o =>
				o.ShortName.Equals("bdkeysize", StringComparison.OrdinalIgnoreCase)
			);
			JsonMaterialProperty lKey = RelevantTreatmentLowerJaw?.Material.MaterialProperties.FirstOrDefault(o =>
				o.ShortName.Equals("bdkeysize", StringComparison.OrdinalIgnoreCase)
			);

			// Cleared first, so that a missing, inconsistent or unknown key size leaves the
			// condition false.
			DataManager.Instance.SetConditionField(
				"bdkeysize",
				false
			);
			// Values are compared with ==, so two missing keys count as equal, and an empty
			// keySize skips the catalog lookup. For example, upper "A" with lower unset is
			// reported as inconsistent outside one-jaw mode, while in one-jaw mode "A" is used.
			if (unimax || uKey?.Value == lKey?.Value)
			{
				keySize = uKey?.Value ?? lKey?.Value ?? string.Empty;
				if (!string.IsNullOrWhiteSpace(keySize))
				{
					// LoadOnceAsync loads the catalog before the lookup, which matches display
					// names ignoring case. Only a match sets the condition and KeySize.
					var bdlpl = BDKeysLPL.Instance;
					await bdlpl.LoadOnceAsync();
					var bdkey = bdlpl.Config?.AllItems.FirstOrDefault(o =>
						o.DisplayName.Equals(keySize, StringComparison.OrdinalIgnoreCase)
					);
					if (bdkey != null)
					{
						DataManager.Instance.SetConditionField(
							"bdkeysize",
							true
						);
						SettingsManager.Instance.KeySize = keySize;
					}
				}
			}
			else
			{
				await ReportParameterInconsistency(
					Resources.GetString("WarningInconsistentKeySizeSetup"),
					$"Inconsistent bd key size was detected; upper jaw related info: {uKey?.Value ?? "Not set"}, lower jaw related info {lKey?.Value ?? "Not set"} ! "
				);
			}
			// Missing values become empty strings, so two missing values are equal and set nothing
			// beyond the false flag. The upper value wins unless it is blank. For example, upper
			// "X" with lower "X" stores "X-X", and "X-Y" is kept unchanged.
			string uTM = string.Empty;
			DataManager.Instance.HasSolbeNorelection = false;
			string uTMuj = RelevantTreatmentUpperJaw
				?.Material.MaterialProperties.FirstOrDefault(o =>
					o.ShortName.Equals("SolbeNorelection", StringComparison.OrdinalIgnoreCase)
				)
				?.Value ?? string.Empty;
			string uTMlj = RelevantTreatmentLowerJaw
				?.Material.MaterialProperties.FirstOrDefault(o =>
					o.ShortName.Equals("SolbeNorelection", StringComparison.OrdinalIgnoreCase)
				)
				?.Value ?? string.Empty; 
			if (unimax || uTMuj == uTMlj)
			{
				uTM = string.IsNullOrWhiteSpace(uTMuj) ? uTMlj : uTMuj;
				if (!string.IsNullOrWhiteSpace(uTM))
				{
					DataManager.Instance.HasSolbeNorelection = true;
					if (uTM.Contains("-"))
					{
						SettingsManager.Instance.SolbeNorelection = uTM;
					}
					else
					{
						SettingsManager.Instance.SolbeNorelection = $"{uTM}-{uTM}";
					}
				}
			}
			else
			{
				await ReportParameterInconsistency(
					string.Format(
						Resources.GetString("WarningInconsistentSolbeNoretup"),
						uTMuj,
						uTMlj
					),
					$"Inconsistent teethmaster combination was detected {uTMuj}-{uTMlj}! "
				);
			}
		}

		/// <summary>
		/// In one-jaw mode, copies every non-null boolean of the single treatment into conditions,
		/// upper treatment first. Otherwise it pairs the upper and lower fields by name, and that
		/// path needs both relevant treatments to be non-null.
		/// </summary>
		private async Task AddBooleanParametersToDataManager(bool unimax)
		{
			if (unimax)
			{
				JsonTreatment treatment =
					RelevantTreatmentUpperJaw ?? RelevantTreatmentLowerJaw;
				foreach (var bParam in treatment.BooleanFields)
				{
					// Condition keys are the trimmed, lower-cased short names, and null values are
					// skipped, so existing conditions keep their value.
					string key = bParam.ShortName.Trim().ToLower();
					bool? value = bParam.Value;
					if (value != null)
					{
						DataManager.Instance.SetConditionField(key, value.Value ? true : false);
					}
				}
			}
			else
			{
				// Only fields present in both jaws are considered; an upper field with no lower
				// namesake, and lower-only fields, are ignored. Equal non-null values are pushed
				// under the lower-cased name. A difference, including set versus unset, is
				// reported, and the condition is left unchanged.
				foreach (var uBoolParam in RelevantTreatmentUpperJaw.BooleanFields)
				{
					JsonBooleanField lBoolParam = RelevantTreatmentLowerJaw.BooleanFields.FirstOrDefault(p =>
						p.ShortName.Equals(uBoolParam.ShortName, StringComparison.OrdinalIgnoreCase)
					);
					if (uBoolParam != null && lBoolParam != null)
					{
						// When the condition is already defined, the warning also shows its
						// current value as the one that stays in effect; otherwise a plain warning
						// is shown.
						if (lBoolParam?.Value != uBoolParam?.Value)
						{
							//
							// this worktype has settings as a cond. option but
							// upper and lower jaw have conflicting settings
							//
							if (
								DataManager.Instance.ConditionDefined(
									uBoolParam.ShortName.ToLower()
								)
							)
							{
								await ReportParameterInconsistency(
									string.Format(
										Resources.GetString("WarningInconsistentBooleanWithFallback"),
										uBoolParam.ShortName,
										DataManager.Instance.GetConditionValue(
											uBoolParam.ShortName
										)
									),
									$"Inconsistent boolean setting was detected; upper jaw related info: {uBoolParam.Value?.ToString() ?? "Not set"}, lower jaw related info {lBoolParam.Value?.ToString() ?? "Not set"} ! "
								);
							}
							else
							{
								await ReportParameterInconsistency(
									string.Format(
										Resources.GetString("WarningInconsistentBoolean"),
										uBoolParam.ShortName
									),
									$"Inconsistent boolean setting was detected; upper jaw related info: {uBoolParam.Value?.ToString() ?? "Not set"}, lower jaw related info {lBoolParam.Value?.ToString() ?? "Not set"} ! "
								);
							}
						}
						else
						{
							// push it -- either from up or lower jaw
							if (lBoolParam.Value != null)
							{
								DataManager.Instance.SetConditionField(
									uBoolParam.ShortName.ToLower(),
									lBoolParam.Value.Value
								);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Static and independent of the imports: a jaw counts as having teeth when any work object
		/// with treatments applies to it. Half-apply objects count for both jaws, and
		/// UpperJaw/LowerJaw objects for their own. Whole-arch objects count by number: below 30
		/// for the upper jaw and above 30 for the lower, so 30 counts for neither. A null project
		/// or work object list leaves both flags unchanged.
		/// </summary>
		public static void ExtractJawHasWorktypeInfo(ProjectFile dentalProject)
		{
			if (dentalProject == null || dentalProject.WorkObjects == null)
				return;
			Instance.IsUpperJawToothDefined =
				dentalProject.WorkObjects.FirstOrDefault(w =>
					(
						w.ApplyType == JsonApplyType.TwoSidedApplyHalf
						|| w.ApplyType == JsonApplyType.UpperJaw
					)
					&& w.Treatments.Count > 0
				) != null
				|| dentalProject.WorkObjects.FirstOrDefault(w =>
					w.ApplyType == JsonApplyType.TwoSidedApplyWhole
					&& w.Treatments.Count > 0
					&& w.Number < 30
				) != null;

			Instance.IsLowerJawToothDefined =
				dentalProject.WorkObjects.FirstOrDefault(w =>
					(
						w.ApplyType == JsonApplyType.TwoSidedApplyHalf
						|| w.ApplyType == JsonApplyType.LowerJaw
					)
					&& w.Treatments.Count > 0
				) != null
				|| dentalProject.WorkObjects.FirstOrDefault(w =>
					w.ApplyType == JsonApplyType.TwoSidedApplyWhole
					&& w.Treatments.Count > 0
					&& w.Number > 30
				) != null;
		}
		/// <summary>
		/// Sets DataManager.DentureBorder when the XML has one upper and one lower denture
		/// restoration, each with one base plate margin of at least four points. SingleOrDefault
		/// throws when more than one restoration or margin matches. This method only ever sets the
		/// flag to true and never clears it.
		/// </summary>
		internal static void ExtractInformamtionFrom(HyperDentXmlInfo info)
		{
			if (info == null)
				return;
			XMLRestauration restorationFrom = info.Restaurations.SingleOrDefault(x =>
				x.Type.Trim().ToLower().StartsWith("upperdenture")
			);
			XMLRestauration restorationTo = info.Restaurations.SingleOrDefault(x =>
				x.Type.Trim().ToLower().StartsWith("lowerdenture")
			);

			if (restorationFrom != null && restorationTo != null)
			{
				XMLMargin ujMargin = restorationFrom.Margin.SingleOrDefault(o =>
					o.Type.Trim().Equals(XMLMargin.BASEPLATE, StringComparison.OrdinalIgnoreCase)
				);
				XMLMargin ljMargin = restorationTo.Margin.SingleOrDefault(o =>
					o.Type.Trim().Equals(XMLMargin.BASEPLATE, StringComparison.OrdinalIgnoreCase)
				);
				if (
					ujMargin != null
					&& ljMargin != null
					&& ujMargin.Points.Count > 3
					&& ljMargin.Points.Count > 3
				)
				{
					// valid denture border was found
					DataManager.Instance.DentureBorder = true;
				}
			}
		}
	}
}
