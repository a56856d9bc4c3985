/*
 * Moves tooth treatments in both directions between the project's JSON work objects and
 * exocad-style tooth data. ConvertToToothList walks every work object and keeps the treatments
 * that the caller's predicate accepts. It writes one or two of them per tooth into the
 * construction file, passing a shifted number from CalculateShiftedTeeth for teeth that follow
 * minimized teeth in their quadrant. ConvertToothSchema goes the other way: it builds Tooth
 * objects from an XML dental project or construction info by resolving the work type and material,
 * using brand migration mappings as a fallback, and then maps dynamics and parameters through the
 * private ConvertFromExoCad helpers. ImportTreatmentDataFromCIAsync chains that reverse path and
 * saves the result. Several helpers set ApplicationValue or Value directly on field objects taken
 * from the work type configuration before wrapping them.
 */
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.Portal;
using Dental.Utils.WorkTypes.Json;
using Dental.Utils.XMLUtils.ConstructionInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.Utils.Project.Exocad
{
	// implant based teeth are specified in construction information file but not in project.xml file. Inject 'virtual' treatments for these situations.
	// Example: exocad project with only implant based work types which cannot handled by dentalcad
	public class TreatmentUtils
	{
		/// <summary>
		/// Only inner work objects with exactly one or two supported treatments are written; any
		/// other count is passed over silently. With two, the pair must contain an implant-based
		/// treatment, and both are added with de-duplicated boolean fields. With one, an
		/// implant-based non-nested work type is rejected unless the target is XMLConstructionInfo,
		/// and minimized work types are skipped.
		/// </summary>
		public static void ConvertToToothList<T>(ExocadTreatment constructionFile, ProjectFile projectFile, Configuration workTypeConfiguration, T selectedOpt, Func<string, T, bool> supportF)
		{
			// Multi-die projects get an empty map, so every tooth is added with the shift value 0.
			Dictionary<int, int> shiftedToothNumbers = null;
			if (!projectFile.IsMultiDie.Value)
				shiftedToothNumbers = CalculateShiftedTeeth(projectFile.WorkObjects, workTypeConfiguration.GetWorkTypes());
			else
				shiftedToothNumbers = new Dictionary<int, int>();

			foreach (var workObject in projectFile.WorkObjects)
			{
				foreach (var innerWorkObject in workObject.Load())
				{
					var availableJsonTreatments = innerWorkObject.Treatments.Where(tr => supportF(tr.WorkType.ShortName, selectedOpt)).ToList();
					// Which of the two is implant-based is found by IsImplantBased, not by
					// position; if neither is, nothing is written for this tooth.
					if (availableJsonTreatments.Count == 2) // two treatments per tooth, here we support implantbased work type
					{
						var implantBasedTreatment = availableJsonTreatments.FirstOrDefault(x => x.WorkType.IsImplantBased);
						JsonTreatment connectedTreatment = null;

						if (implantBasedTreatment != null)
						{
							connectedTreatment = GetFirstConnectedTreatment(implantBasedTreatment, availableJsonTreatments.Where(x => x.Id != implantBasedTreatment.Id).ToList(), workTypeConfiguration);

							if (connectedTreatment != null)
							{
								var bfe1 = connectedTreatment.BooleanFields;
								var bfe2 = implantBasedTreatment.BooleanFields;

								// Both filters read the original lists before either is replaced,
								// so each side is compared against the other's unfiltered fields.
								// A field that is set on both sides ends up on only one of them: a
								// true value wins over false, and equal values stay on the
								// implant-based side.
								var bfFilteredByDefinition1 = FilterConnectedBooleandFields(connectedTreatment.BooleanFields, implantBasedTreatment.BooleanFields, false);
								var bfFilteredByDefinition2 = FilterConnectedBooleandFields(implantBasedTreatment.BooleanFields, connectedTreatment.BooleanFields, true);

								// The filtered lists are swapped in only for the two AddTreatment
								// calls and put back right after, so the JSON treatments keep
								// their full boolean fields.
								connectedTreatment.BooleanFields = bfFilteredByDefinition1;
								implantBasedTreatment.BooleanFields = bfFilteredByDefinition2;

								// TryGetValue leaves toothNumber at 0 when the tooth has no entry
								// in the shift map.
								shiftedToothNumbers.TryGetValue(innerWorkObject.Number, out var toothNumber);
								constructionFile.AddTreatment(innerWorkObject, connectedTreatment, workTypeConfiguration, projectFile.IsMultiDie.Value, toothNumber);
								constructionFile.AddTreatment(innerWorkObject, implantBasedTreatment, workTypeConfiguration, projectFile.IsMultiDie.Value, toothNumber);

								connectedTreatment.BooleanFields = bfe1;
								implantBasedTreatment.BooleanFields = bfe2;
							}
						}
					}
					else if (availableJsonTreatments.Count == 1)
					{
						var jTreatment = availableJsonTreatments.FirstOrDefault();

						if (jTreatment != null)
						{
							// Only XMLConstructionInfo targets accept a lone implant-based
							// treatment; other targets stop the whole conversion with a localized
							// ArgumentException naming the tooth and work type.
							if (!(constructionFile is XMLUtils.ConstructionInfo.XMLConstructionInfo) && jTreatment.WorkType.IsImplantBased && !jTreatment.WorkType.IsNestedWorktype)
								throw new ArgumentException(Resources.GetString("Error_StartCAD_OnlyImplantbasedWorkType", innerWorkObject.Number, jTreatment.WorkType.ShortName));

							// This skip matches CalculateShiftedTeeth, which does not renumber
							// minimized teeth and shifts the later teeth in the same quadrant down
							// past them.
							if (workTypeConfiguration.GetWorkTypes().FirstOrDefault(x => x.ShortName == jTreatment.WorkType.ShortName).ToothShownMinimized)
								continue;
						}

						shiftedToothNumbers.TryGetValue(innerWorkObject.Number, out var toothNumber);
						constructionFile.AddTreatment(innerWorkObject, jTreatment, workTypeConfiguration, projectFile.IsMultiDie.Value, toothNumber);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the first argument is not implant-based. Otherwise the loop stops at
		/// the first non-null entry, so the result is the first non-null treatment in the list, or
		/// null for an empty list. The work type lookups do not affect the result.
		/// </summary>
		private static JsonTreatment GetFirstConnectedTreatment(JsonTreatment implantbasedTreatment, List<JsonTreatment> treatments, Configuration workTypeConfiguration)
		{
			JsonTreatment connectedTreatment = null;

			// True if implantbased part of the esentially split treatment is still the correct part for exocad. Both parts are usually passed to the function.
			if (!implantbasedTreatment.WorkType.IsImplantBased)
				return null;

			var workTypes = workTypeConfiguration.GetWorkTypes().ToList();
			var ibWt = workTypes.FirstOrDefault(x => x.Id == implantbasedTreatment.WorkType.Id);

			for (int i = 0; i < treatments.Count && connectedTreatment is null; i++)
			{
				JsonTreatment treatment = treatments[i];
				var wt = workTypes.FirstOrDefault(x => x.Id == treatment.WorkType.Id);
				connectedTreatment = treatment;
			}
			return connectedTreatment;
		}

		/// <summary>
		/// Keeps only fields from the first list that have a value. A field is kept when the other
		/// list has no valued field of the same ShortName, or when it is true and the other is
		/// false, or when the two are equal and the prefer flag is set. For example, X=true against
		/// X=false is kept, X=false against X=true is dropped, and X=false against X=false is kept
		/// only when the flag is true.
		/// </summary>
		private static List<JsonBooleanField> FilterConnectedBooleandFields(List<JsonBooleanField> treatment, List<JsonBooleanField> connectedTreatment, bool preferTreatmentOverConnectedTreatment)
		{
			List<JsonBooleanField> result = new List<JsonBooleanField>();
			foreach (var bField in treatment)
			{
				if (bField.Value.HasValue)
				{
					var x1 = connectedTreatment.Where(b => b.Value.HasValue && b.ShortName == bField.ShortName).FirstOrDefault();
					if (x1 != null)
					{
						if (bField.Value != x1.Value)
						{ // if values differs, value activation have more important than default value. Default value only used when both fields had a valid value false or null (not set).
							if (x1.Value == false)
							{ // remove 'false'. Some softwares handles 'null' and 'false' the same.
								result.Add(bField);
							}
						}
						else if (preferTreatmentOverConnectedTreatment)
							result.Add(bField);
					}
					else
						result.Add(bField);
				}
			}
			return result;
		}

		/// <summary>
		/// Each dynamic is matched first against the text fields and only then against the material
		/// properties, so a text field hides a material property that has the same ShortName.
		/// Dynamics that match neither are dropped.
		/// </summary>
		private static void ConvertFromExoCad_ProcessTextDynamicsForConversion(IEnumerable<TextField> textOverrides, IEnumerable<MaterialProperty> materialProperties, IEnumerable<Dynamic> dynamics, Treatment treatment)
		{
			foreach (var dynamic in dynamics)
			{
				var tField = textOverrides.FirstOrDefault(x => x.ShortName == dynamic.Name);
				if (tField != null)
				{
					// If no choice has the dynamic's value as its ShortName, ApplicationValue
					// becomes null, and the field is still added.
					tField.ApplicationValue = tField.Choices.FirstOrDefault(x => x.ShortName == dynamic.Value);
					treatment.TextParameters.Add(new DentalTextField(tField, treatment?.Material?.Id, null));
				}
				else
				{
					// When no property has the dynamic's name, the brand migration table maps an
					// old ShortName to its new one for a second lookup.
					var materialProperty = materialProperties.FirstOrDefault(x => x.ShortName == dynamic.Name);
					if (materialProperty is null)
					{
						var mapping = BrandConfig.Instance.Migration.MaterialProperties.FirstOrDefault(o => o.OldShortName == dynamic.Name);
						if (mapping != null)
							materialProperty = materialProperties.FirstOrDefault(x => x.ShortName == mapping.NewShortName);
					}
					if (materialProperty != null)
					{
						// An unknown value leaves the property's current Value in place, but the
						// property is still added to the treatment.
						var matchedChoice = materialProperty.AllChoices.Where(x => x == dynamic.Value).FirstOrDefault();

						if (!String.IsNullOrEmpty(matchedChoice))
							materialProperty.Value = matchedChoice;

						treatment.MaterialProperties.Add(new DentalMaterialProperty(materialProperty, null));
					}
				}
			}
		}

		/// <summary>
		/// Builds a separate implant-based treatment and adds it to the tooth only when both its
		/// work type and its material resolve; otherwise the tooth is left unchanged. The
		/// ImplantType dynamic takes precedence. The implantType and implantMaterial arguments are
		/// used only when that dynamic is absent.
		/// </summary>
		private static void ConvertFromExoCad_ProcessImplantBasedForConversion(Tooth tooth, IEnumerable<Dynamic> dynamics, IEnumerable<WorkType> workTypes, string implantType, string implantMaterial)
		{
			var implantBased = new Treatment();

			var implantBasedWorkType = dynamics.FirstOrDefault(x => string.Equals(x.Name, "ImplantType", StringComparison.OrdinalIgnoreCase));
			if (implantBasedWorkType != null)
			{
				var implantBasedMaterial = dynamics.FirstOrDefault(x => string.Equals(x.Name, "MaterialAbutment", StringComparison.OrdinalIgnoreCase)) ?? dynamics.FirstOrDefault(a => string.Equals(a.Name, "MaterialPostAndCore", StringComparison.OrdinalIgnoreCase));
				// Continues when there is a material dynamic, a material argument, or an
				// ImplantType of PostAndCore. PostAndCore can still get a material from the NP_L
				// fallback below.
				if (implantBasedMaterial != null || !string.IsNullOrEmpty(implantMaterial) || string.Equals(implantBasedWorkType.Value, "PostAndCore", StringComparison.OrdinalIgnoreCase))
				{
					var implantBasedWorkTypeJson = workTypes.FirstOrDefault(x => string.Equals(x.ShortName, implantBasedWorkType.Value, StringComparison.OrdinalIgnoreCase));
					// The material name from the dynamic is compared case-sensitively here, unlike
					// the work type name.
					var implantBasedMaterialJson = implantBasedWorkTypeJson?.GetMaterialsAssociated().FirstOrDefault(x => x.ShortName == (implantBasedMaterial?.Value ?? implantMaterial));
					if (string.Equals(implantBasedWorkTypeJson?.ShortName, "PostAndCore", StringComparison.OrdinalIgnoreCase) && implantBasedMaterialJson is null)
						implantBasedMaterialJson = implantBasedWorkTypeJson.GetMaterialsAssociated().FirstOrDefault(x => x.ShortName == "NP_L");
					if (implantBasedWorkTypeJson != null && implantBasedMaterialJson != null)
					{
						implantBased.WorkType = implantBasedWorkTypeJson;
						implantBased.Material = implantBasedMaterialJson;
						// Only the boolean dynamics that hang off a parent parameter are applied
						// to this treatment; the main treatment's boolean pass excludes exactly
						// these.
						ConvertFromExoCad_ProcessBooleanDynamicsForConversion(implantBasedWorkTypeJson.GetBooleanFieldsAssociated(), dynamics.Where(x => (x.Value.ToLower() == "true" || x.Value.ToLower() == "false") && x.Attributes.Any(y => y.Name == "ParentParamRef")), implantBased);
						tooth.AddTreatment(implantBased);
					}
				}
			}
			else if (!string.IsNullOrEmpty(implantType))//no abutment exist in exocad archive, legacy stuff
			{
				// For PostAndCore a blank material defaults to NP_L. Any other implant type needs
				// a non-empty implantMaterial, or nothing is added.
				var processedImplantMaterial = !string.Equals(implantType, "PostAndCore", StringComparison.OrdinalIgnoreCase) ? implantMaterial : (String.IsNullOrWhiteSpace(implantMaterial) ? "NP_L" : implantMaterial);

				if (!string.IsNullOrEmpty(processedImplantMaterial))
				{
					var implantBasedWorkTypeJson = workTypes.FirstOrDefault(x => string.Equals(x.ShortName, implantType, StringComparison.OrdinalIgnoreCase));

					var implantBasedMaterialJson = implantBasedWorkTypeJson?.GetMaterialsAssociated().FirstOrDefault(x => string.Equals(x.ShortName, processedImplantMaterial, StringComparison.OrdinalIgnoreCase));
					if (implantBasedWorkTypeJson != null && implantBasedMaterialJson != null)
					{
						implantBased.WorkType = implantBasedWorkTypeJson;
						implantBased.Material = implantBasedMaterialJson;
						tooth.AddTreatment(implantBased);
					}
				}
			}
		}

		/// <summary>
		/// Dynamics without a boolean field of the same ShortName are ignored. bool.Parse throws on
		/// anything other than true or false, which is why every caller first filters the dynamics
		/// to those two values, ignoring case.
		/// </summary>
		private static void ConvertFromExoCad_ProcessBooleanDynamicsForConversion(IEnumerable<BooleanField> booleanOverrides, IEnumerable<Dynamic> dynamics, Treatment treatment)
		{
			foreach (var dynamic in dynamics)
			{
				var bField = booleanOverrides.FirstOrDefault(x => x.ShortName == dynamic.Name);
				if (bField != null)
				{
					bField.ApplicationValue = bool.Parse(dynamic.Value);
					treatment.BooleanParameters.Add(new DentalBooleanField(bField));
				}
			}
		}

		/// <summary>
		/// Converts each tooth from dp, or from ci when dp supplies no teeth, so one of them must
		/// provide teeth. On the first work type or material that cannot be resolved, it sets
		/// IncorrectVersion and a message and returns the teeth converted so far. ServerResult
		/// becomes Success only after every tooth has been converted.
		/// </summary>
		public static async Task<List<Tooth>> ConvertToothSchema(PortalResult<ProjectFile> result, bool isMultiDieProject, Configuration wtd, DentalProject dp, XMLConstructionInfo ci, EProjectSource source = EProjectSource.Undefined)
		{
			List<Tooth> teeth = new();
			List<ITooth> teethData = dp?.Teeth?.ToList<ITooth>() ?? ci?.Teeth?.ToList<ITooth>();
			foreach (var xmlTooth in teethData)
			{
				var tooth = new Tooth();
				var treatment = new Treatment();
				bool isCombinedWorkType = false;

				// Multi-die numbers carry an offset of 100, so 111 becomes 11.
				tooth.Number = isMultiDieProject ? xmlTooth.ToothNumber - 100 : xmlTooth.ToothNumber;

				await tooth.Description.SetAsync((xmlTooth as XMLToothDentalProject)?.DieDescription);

				Dynamic connector = null;
				if (dp != null)
				{
					// Project teeth read the connector from the MesialConnector dynamic;
					// construction info teeth use IsConnectToMesialNeighbor, and a missing value
					// counts as false.
					connector = xmlTooth.Dynamics.FirstOrDefault(x => x.Name == "MesialConnector");// Revision
					if (connector != null)
						tooth.IsConnectorSet = connector.Value.ToLower() == "true";
				}
				else if (connector == null && ci != null)
				{
					tooth.IsConnectorSet = (xmlTooth as XMLTooth)?.IsConnectToMesialNeighbor ?? false;// ScanProjects or UnknownScanProjects
				}

				string implantType = null;
				if (dp != null)
					implantType = xmlTooth.Dynamics.FirstOrDefault(x => x.Name == "ImplantType")?.Value;// Revision
				else if (string.IsNullOrEmpty(implantType) && ci != null)
					implantType = (xmlTooth as XMLTooth)?.ImplantType;// ScanProjects or UnknownScanProjects

				WorkType workType = null;
				if (!String.IsNullOrEmpty(implantType))
				{
					var materialAbutment = xmlTooth.Dynamics.FirstOrDefault(a => string.Equals(a.Name, "MaterialAbutment", StringComparison.OrdinalIgnoreCase))?.Value;
					if (materialAbutment == null)
						materialAbutment = xmlTooth.Dynamics.FirstOrDefault(a => string.Equals(a.Name, "MaterialPostAndCore", StringComparison.OrdinalIgnoreCase))?.Value;
					// A combined work type is tried only when the abutment material is absent or
					// equals the tooth material. The name looked up is the reconstruction type and
					// the implant type joined by one space.
					if (string.IsNullOrEmpty(materialAbutment) || string.Equals(xmlTooth.Material, materialAbutment, StringComparison.OrdinalIgnoreCase))
					{
						var satanTest = $"{xmlTooth.ReconstructionType} {implantType}";
						workType = GetWorkType(wtd, satanTest);

						if (workType != null)
						{
							treatment.WorkType = workType;
							isCombinedWorkType = true;
						}
					}
				}
				// Without a combined match, the plain reconstruction type is used, and
				// isCombinedWorkType stays false so that the implant part is built as its own
				// treatment further down.
				if (workType is null)
				{
					workType = GetWorkType(wtd, xmlTooth.ReconstructionType);

					if (workType != null)
						treatment.WorkType = workType;
					else
					{
						// Returns early, leaving the teeth converted so far in the list and the
						// error in result.
						result.ServerResult = EResult.IncorrectVersion;
						var msg = Resources.GetString("Error_ExoCadImport_WorktypeInCompatible");
						result.Message = msg;
						RunningLog.Instance.WriteLine(msg);
						return teeth;
					}
				}

				// material
				// matching per name
				var material = workType.GetMaterialsAssociated().FirstOrDefault(x => string.Equals(x.ShortName, xmlTooth.Material, StringComparison.InvariantCultureIgnoreCase));

				// Material lookup falls back to the brand migration mapping, then to two special
				// cases: MissingTooth takes the work type's first material outright, and a
				// PostAndCore implant with no match takes NP_L.
				if (material is null)
				{
					var mapping = BrandConfig.Instance.Migration.Materials.FirstOrDefault(o => string.Equals(o.OldShortName, xmlTooth.Material, StringComparison.InvariantCultureIgnoreCase));
					if (mapping != null)
						material = workType.GetMaterialsAssociated().FirstOrDefault(x => string.Equals(x.ShortName, mapping.NewShortName, StringComparison.InvariantCultureIgnoreCase));
				}

				// ScanProject GeometryType MissingTooth Workarround
				if (string.Equals(treatment.WorkType?.ShortName, "MissingTooth", StringComparison.InvariantCultureIgnoreCase))
					material = workType.GetMaterialsAssociated().FirstOrDefault();

				if (xmlTooth is XMLTooth xmlToothPre && string.Equals(xmlToothPre.ImplantType, "PostAndCore", StringComparison.OrdinalIgnoreCase) && material is null)
					material = workType.GetMaterialsAssociated().FirstOrDefault(x => string.Equals(x.ShortName, "NP_L", StringComparison.InvariantCultureIgnoreCase));
				// ----------------------legacy workarround----------------------

				if (material != null)
					treatment.Material = material;
				else if (source != EProjectSource.ThreeShape_3ox)
				{
					// For the 3Shape 3ox source a missing material is tolerated and conversion
					// continues with a null material; every other source aborts here.
					result.ServerResult = EResult.IncorrectVersion;
					var msg = Resources.GetString("Error_MaterialNotFoundException", xmlTooth.Material, wtd.DisplayName.Value, workType.DisplayNameMUL);
					result.Message = msg;
					RunningLog.Instance.WriteLine(msg);
					return teeth;
				}

				var materialProperties = wtd.GetAssignedPropertiesForMaterial(material);

				IEnumerable<BooleanField> booleans = workType.GetBooleanFieldsAssociated();
				IEnumerable<TextField> texts = workType.GetTextFieldsAssociated();
				IEnumerable<NumericField> numerics = workType.GetNumericFieldsAssociated(EOverrideFilter.All, material, null);
				IEnumerable<NumericEnumerativeField> enumerics = workType.GetNumericEnumerativeFieldsAssociated(EOverrideFilter.All, material, null);

				// Tooth color exists only on construction info teeth and is added only when it is
				// one of the Color property's choices.
				if (ci != null)
				{
					var colorProp = materialProperties.FirstOrDefault(x => x.ShortName == "Color");
					if (colorProp != null)
					{
						var matchedColor = colorProp.AllChoices.FirstOrDefault(x => x == (xmlTooth as XMLTooth)?.ToothColor);
						if (!string.IsNullOrEmpty(matchedColor))
						{
							colorProp.Value = matchedColor;
							treatment.MaterialProperties.Add(new DentalMaterialProperty(colorProp, null));
						}
					}
				}

				// Booleans that belong to a parent parameter are held back here; they go to the
				// implant-based or combined handling at the end.
				ConvertFromExoCad_ProcessBooleanDynamicsForConversion(booleans, xmlTooth.Dynamics.Where(x => (x.Value.ToLower() == "true" || x.Value.ToLower() == "false") && !x.Attributes.Any(y => y.Name == "ParentParamRef")), treatment);
				// Everything that is not a boolean, the implant type, a child of ImplantType or
				// the connector is treated as a text or material property dynamic.
				ConvertFromExoCad_ProcessTextDynamicsForConversion(texts, materialProperties, xmlTooth.Dynamics.Where(x => !(x.Value.ToLower() == "true" || x.Value.ToLower() == "false" || x.Name == "ImplantType" || Enumerable.Any(x.Attributes, attr => attr.Name == "ParentParamRef" && attr.Value == "ImplantType") || x.Name == "MesialConnector")), treatment);
				foreach (var parameter in xmlTooth.Parameters)
				{
					// A parameter without StepSize is enumerative. It is first matched against the
					// numeric enumerative fields, then against text fields rendered as numeric,
					// whose choice is found by the parameter value's string form.
					if (!parameter.StepSize.HasValue) // enumerative https://wiki.dentalcad.eu/display/EN8/Parameter+107+-+Veneer+Undercutting
					{
						var matchingParam = enumerics.FirstOrDefault(x => x.ShortName == parameter.ShortName);
						if (matchingParam != null)
						{
							// An unmatched option leaves ApplicationValue null, but the field is
							// still added.
							matchingParam.ApplicationValue = matchingParam.Options.FirstOrDefault(x => x.Value == parameter.Value);
							treatment.NumericEnumerativeParameters.Add(new DentalNumericEnumerativeField(matchingParam));
						}
						else
						{
							var matchingParam2 = texts.FirstOrDefault(x => x.IsRenderedAsNumericalField.Value && x.ShortName == parameter.ShortName);
							if (matchingParam2 != null)
							{
								if (parameter.Value != null)
								{
									var mPC = matchingParam2.Choices.FirstOrDefault(x => x.ShortName == parameter.Value.ToString());
									if (mPC != null)
									{
										matchingParam2.ApplicationValue = mPC;
										treatment.TextParameters.Add(new DentalTextField(matchingParam2, treatment?.Material?.Id, null));
									}
								}
							}
						}
					}
					else // numeric
					{
						// A parameter with a StepSize is taken as a plain number and is expected
						// to carry a value, because Value.Value is read directly.
						var matchingParam = numerics.FirstOrDefault(x => x.ShortName == parameter.ShortName);
						if (matchingParam != null)
						{
							matchingParam.ApplicationValue = parameter.Value.Value;
							treatment.NumericParameters.Add(new DentalNumericField(matchingParam));
						}
					}
				}

				/**
				 * New AdditionalTextParameters mapping starts here
				 */
				var dependentParams = xmlTooth.Dynamics.Where(x => x.Attributes.Any(attr => string.Equals(attr.Name, "ParentParamRef", StringComparison.OrdinalIgnoreCase)));
				if (dependentParams != null)
					foreach (var dependentParam in dependentParams)
					{
						// This pass runs after the parameter loop because it looks up parents
						// among the NumericEnumerativeParameters added there; a parent that was
						// not imported leaves its dependents untouched.
						var parentParam = treatment.NumericEnumerativeParameters?.FirstOrDefault(p => p.ShortName == dependentParam.Attributes?.FirstOrDefault(a => string.Equals(a.Name, "ParentParamRef", StringComparison.OrdinalIgnoreCase))?.Value);
						if (parentParam is not null && parentParam.DependentTextualParameters != null)
						{
							var dependentParamByName = parentParam.DependentTextualParameters.FirstOrDefault(o => Equals(o.ShortName, dependentParam.Name));
							if (dependentParamByName != null)
							{
								// The value group is selected by the parent's DefaultValue
								// converted to a string and compared with ValueID, ignoring case.
								if (parentParam.DefaultValue != null)
								{
									var valueGroup = dependentParamByName.ValueGroups?.FirstOrDefault(o => string.Equals(parentParam.DefaultValue.ToString(), o.ValueID, StringComparison.OrdinalIgnoreCase));
									if (valueGroup != null)
									{
										// A choice that is not in the group falls back to the
										// group's first choice, which is null for an empty group,
										// and the substitution is logged.
										var chosenValueGroup = valueGroup.Choices?.FirstOrDefault(c => Equals(c.ShortName, dependentParam.Value));

										if (chosenValueGroup != null)
										{
											dependentParamByName.Value = dependentParam.Value;
										}
										else
										{
											RunningLog.Instance.WriteLine("The choice '{0}' can not be found for the dependent paramater '{1}' of parameter '{2}' where the selection was '{3}'. Fall back to choice '{4}'!", dependentParam.Value, dependentParamByName.ShortName, parentParam.ShortName, parentParam.DefaultValue.ToString(), valueGroup.Choices?.FirstOrDefault()?.ShortName ?? String.Empty);

											dependentParamByName.Value = valueGroup.Choices?.FirstOrDefault()?.ShortName;
										}
									}
									else
									{
										RunningLog.Instance.WriteLine("No valid ValueGroup for the dependent paramater '{0}' of parameter '{1}' where the selection was '{2}'.", dependentParam.Value, dependentParamByName.ShortName, parentParam.ShortName);
									}
								}
							}
						}
					}
				if (ci != null)
				{
					// Thimble data exists only in construction info. A construction file applies
					// when its thimble tooth numbers contain this tooth's number, which has
					// already had any multi-die offset removed.
					var thimbleConstructionFile = ci.ConstructionFile?.Where(a => a.IsThimbleSubstructureDesign && a.ThimbleToothNumbers != null && a.ThimbleToothNumbers.Contains(tooth.Number));
					if (thimbleConstructionFile != null && thimbleConstructionFile.Any())
					{
						if (thimbleConstructionFile.Count() > 1)
						{
							RunningLog.Instance.WriteLine("The tooth '{0}' has more then 1 thimble structure in the construction info, should not happen!", tooth.Number.ToString());
						}
						var thimbleMaterialShortName = thimbleConstructionFile.FirstOrDefault()?.Material;
						var thimbleParent = treatment.NumericEnumerativeParameters?.FirstOrDefault(p => string.Equals(p.ShortName, "ThimbleCrownDesignMode", StringComparison.OrdinalIgnoreCase));
						if (thimbleParent != null)
						{
							var thimbleDependentParam = thimbleParent.DependentTextualParameters?.FirstOrDefault(o => string.Equals(o.ShortName, "MaterialThimbleSubstructure", StringComparison.OrdinalIgnoreCase));

							if (thimbleDependentParam != null)
							{
								if (thimbleParent.DefaultValue != null)
								{
									// The thimble material is used only if it is a choice in the
									// value group picked by the parent's DefaultValue. Here
									// ValueID is compared case-sensitively, while the material
									// name is compared ignoring case.
									var choice = !String.IsNullOrEmpty(thimbleMaterialShortName)
										? thimbleDependentParam.ValueGroups?.FirstOrDefault(v => string.Equals(v.ValueID, thimbleParent.DefaultValue.ToString()))?.Choices?.FirstOrDefault(c => string.Equals(c.ShortName, thimbleMaterialShortName, StringComparison.OrdinalIgnoreCase))
										: null;
									if (choice != null)
									{
										thimbleDependentParam.Value = thimbleMaterialShortName;
									}
									else
									{
										// Without a matching material, the first choice of the
										// group is used, but only when the dependent parameter has
										// no value yet; an existing value is kept.
										var valueGroup = thimbleDependentParam.ValueGroups?.FirstOrDefault(v => string.Equals(v.ValueID, thimbleParent.DefaultValue.ToString()));
										if (valueGroup != null && valueGroup.Choices is not null && valueGroup.Choices.Any() && String.IsNullOrEmpty(thimbleDependentParam.Value))
										{
											thimbleDependentParam.Value = valueGroup.Choices?.FirstOrDefault()?.ShortName;
										}
									}
								}
							}
						}
					}
				}

				// The implant-based treatment is built and offered to the tooth before the main
				// treatment is added to Treatments.
				if (!isCombinedWorkType)
				{
					var implantBased = xmlTooth.Dynamics.Where(x => x.Attributes.Any(y => y.Name == "ParentParamRef") || x.Name == "ImplantType");
					// For legacy construction info teeth the implant material comes from
					// ImplantMaterial, then MaterialAbutment, then MaterialPostAndCore. For teeth
					// that are not XMLTooth, both legacy arguments are null.
					ConvertFromExoCad_ProcessImplantBasedForConversion(tooth, implantBased, wtd.GetWorkTypes(), (xmlTooth as XMLTooth)?.ImplantType, (xmlTooth as XMLTooth)?.ImplantMaterial ?? ((xmlTooth as XMLTooth)?.MaterialAbutment ?? (xmlTooth as XMLTooth)?.MaterialPostAndCore));//legacy
					tooth.Treatments.Add(treatment);
				}
				else
				{
					// A combined work type keeps one treatment. A MaterialAbutment or
					// MaterialPostAndCore dynamic replaces its material only when that name,
					// matched case-sensitively, is among the work type's materials.
					var implantBased = xmlTooth.Dynamics.Where(x => x.Attributes.Any(attr => Equals(attr.Name, "ParentParamRef")) || x.Name == "ImplantType");
					var implantBasedMaterial = implantBased.FirstOrDefault(x => x.Name == "MaterialAbutment");
					if (implantBasedMaterial is null)
						implantBasedMaterial = implantBased.FirstOrDefault(x => x.Name == "MaterialPostAndCore");
					if (implantBasedMaterial != null)
					{
						var implantBasedMaterialJson = workType.GetMaterialsAssociated().FirstOrDefault(x => x.ShortName == implantBasedMaterial.Value);
						if (implantBasedMaterialJson != null)
						{
							treatment.Material = implantBasedMaterialJson;
							ConvertFromExoCad_ProcessBooleanDynamicsForConversion(workType.GetBooleanFieldsAssociated(), implantBased.Where(x => (x.Value.ToLower() == "true" || x.Value.ToLower() == "false") && x.Attributes.Any(y => y.Name == "ParentParamRef")), treatment);
						}
					}
					tooth.Treatments.Add(treatment);
				}

				teeth.Add(tooth);
			}

			result.ServerResult = EResult.Success;
			return teeth;
		}

		/// <summary>
		/// Names are trimmed and compared case-insensitively. When no work type matches, the brand
		/// migration table maps an old ShortName to a new one for a second lookup, and null is
		/// returned if that also fails.
		/// </summary>
		private static WorkType GetWorkType(Configuration wtd, string shortName)
		{
			shortName = shortName.Trim(); // sometimes the shortname has trailing spaces

			var wt = wtd.GetWorkTypes().FirstOrDefault(x => string.Equals(x.ShortName, shortName, StringComparison.InvariantCultureIgnoreCase));
			if (wt is null)
			{
				var mapping = BrandConfig.Instance.Migration.Worktypes.FirstOrDefault(o => string.Equals(o.OldShortName, shortName, StringComparison.InvariantCultureIgnoreCase));
				if (mapping != null)
					wt = wtd.GetWorkTypes().FirstOrDefault(x => string.Equals(x.ShortName, mapping.NewShortName, StringComparison.InvariantCultureIgnoreCase));
			}
			return wt;
		}

		/// <summary>
		/// Returns false without changing the project when there is no project file, the folder
		/// does not hold exactly one construction info file, deserialization yields null, no work
		/// type definition is found, or the conversion fails.
		/// </summary>
		public async static Task<bool> ImportTreatmentDataFromCIAsync(ProjectFile projectFile)
		{
			if (projectFile == null)
				return false;

			XMLConstructionInfo ci = null;
			var cifileList = await projectFile.LazyFolder.Value.GetFilesAsync(Core.IO.FolderDepth.Shallow, Constants.CONSTRUCTION_INFO_FILEEXTENSION);
			if (cifileList.Count == 1)
				ci = await Core.IO.DataStorage.DeserializeXMLData<XMLConstructionInfo>(cifileList.First());
			if (ci == null)
				return false;

			// The construction info is prepared for conversion before any tooth is read from it.
			ConstructionInfoUtils.ConstructionInfo_PrepareForConversion(ci);

			var result = new PortalResult<ProjectFile>();
			result.ServerResult = EResult.Success;
			var wtd = await DataServices.WorktypeConfigDataService.GetWorktypeDefinitionByProjectFileAsync(projectFile);
			if (wtd == null)
				return false;

			// dp is null, so every tooth comes from the construction info and the construction
			// info branches in ConvertToothSchema apply.
			var importedTeeth = await TreatmentUtils.ConvertToothSchema(result, projectFile.IsMultiDie.Value, wtd.Configuration.Value, null, ci);

			if (!result.Success)
				return false;

			// Only the work objects whose numbers appear among the imported teeth are removed;
			// other teeth in the project stay as they are.
			await projectFile.WorkObjects.UIRemoveAllAsync((o, a, b) => importedTeeth.Any(x => x.Number == o.Number), false);
			foreach (var tooth in importedTeeth)
			{
				await projectFile.ApplyToothAsync(tooth);
			}
			// The delegate handed in by PerformIOAsync is called with the project file and its
			// folder, after all imported teeth have been applied.
			await ProjectFile.PerformIOAsync(async sf =>
			{
				var folder = projectFile.LazyFolder.Value;
				await sf(projectFile, folder, null, true);
			});

			return true;
		}

		/// <summary>
		/// Works quadrant by quadrant in ascending tooth order. Each tooth whose first treatment's
		/// work type is minimized raises a skip count and keeps its number. Each later treated
		/// tooth is shifted down by that count, and only changed numbers are stored. For example,
		/// if a quadrant holds treated teeth 33, 34 and 35 and only 34 is minimized, the map gets
		/// {35: 34}. Teeth without treatments neither count nor shift.
		/// </summary>
		private static Dictionary<int, int> CalculateShiftedTeeth(CompatibleObservableCollection<JsonWorkObject> workObjects, IEnumerable<WorkType> workTypes)
		{
			var result = new Dictionary<int, int>();

			for (int i = 0; i < 4; i++)
			{
				IEnumerable<int> toothNumbers = i switch
				{
					0 => Portal.Teeth.TOOTH_NUMBERS_LOWER_LEFT,
					1 => Portal.Teeth.TOOTH_NUMBERS_LOWER_RIGHT,
					2 => Portal.Teeth.TOOTH_NUMBERS_UPPER_LEFT,
					3 => Portal.Teeth.TOOTH_NUMBERS_UPPER_RIGHT,
					_ => new List<int>(),
				};

				// Work objects whose numbers are in none of the four quadrant lists are never
				// considered and are not shifted.
				var consideredWorkObjects = workObjects.Where(o => toothNumbers.Contains(o.Number)).OrderBy(o => o.Number);

				int skippedTeeth = 0;
				foreach (var workObject in consideredWorkObjects)
				{
					// Only the first treatment decides whether a tooth is minimized, whether or
					// not the caller's predicate would accept it.
					if (workObject.Treatments?.Any() == true)
					{
						var treatment = workObject.Treatments.FirstOrDefault();
						var wt = workTypes.FirstOrDefault(x => x.ShortName == treatment.WorkType.ShortName);

						int newToothNumber = 0;
						if (wt.ToothShownMinimized)
						{
							skippedTeeth++;
							newToothNumber = workObject.Number;
						}
						else
							newToothNumber = workObject.Number - skippedTeeth;

						if (workObject.Number != newToothNumber)
							result[workObject.Number] = newToothNumber;
					}
				}
			}

			return result;
		}
	}
}
