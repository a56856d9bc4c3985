/*
 * Builds the monoblock panel of an export view from the choices of a text field found by the
 * monoblock keyword. FillEntriesAsync keeps only materials whose short name follows
 * "Color_<colour>_" in some choice. AfterChangingSelectedMaterialAsync then lists the colours
 * paired with the selected material. ApplyImplAsync rebuilds "Color_<colour>_<material>" and
 * stores the first choice name ending with it in the data manager. Export is allowed only when
 * each jaw has an antagonist or a model mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;

namespace Dental.CAD.ViewModels.Expands
{
	public class MonoblockExpand : MaterialSettingsExpand
	{
		private readonly BalticExportViewModel _root;

		public readonly UIPropertyS<bool> Export;
		public readonly UIPropertyS<bool> CanExport;
		public readonly UIPropertyS<bool> CanSelectMaterial;

		/// <summary>
		/// The parameterless constructor passes the default BalticExportViewModel wrapper instance
		/// as root.
		/// </summary>
		public MonoblockExpand() : this(Wrapper<BalticExportViewModel>.DefaultInstance) { }

		// Use "root" here to avoid circular dependency.
		public MonoblockExpand(BalticExportViewModel root) : base(new PropertyCA<bool>(null, true))
		{
			_root = root;

			Export = new(UID(nameof(Export)));

			var existAntUpperJaw = DataManager.Instance.GetConditionalProperty("antagonistupperjaw");
			var existAntLowerJaw = DataManager.Instance.GetConditionalProperty("antagonistlowerjaw");
			var existModelUpperJaw = StateMachine.Instance.GetExistenceProperty(eDentalObject.Upper_Jaw_UMesh);
			var existModelLowerJaw = StateMachine.Instance.GetExistenceProperty(eDentalObject.Lower_Jaw_UMesh);

			// Each jaw needs either an antagonist or a model mesh. For example, an upper model
			// with neither a lower antagonist nor a lower mesh gives (false || true) && (false ||
			// false) = false, which disables ApplyCmd.
			CanExport = new(UID(nameof(CanExport)), UIAutoCompute.Get<bool, bool, bool, bool, bool>(existAntUpperJaw, existModelUpperJaw, existAntLowerJaw, existModelLowerJaw, static (a, b, c, d) => (a || b) && (c || d)));
			
			// The material picker is enabled only while more than one material is available and
			// Export is on.
			CanSelectMaterial = new (UID(nameof(CanSelectMaterial)), UIAutoCompute.Get<bool, bool, bool>(AvailableMaterialsCW.ContainsMultipleItems, Export, static (a, b) => a && b));
			
			// The command can execute only while CanExport is true.
			ApplyCmd = new AsyncRelayCommand(RCCA(nameof(ApplyCmd)), new AsyncRelayCommand.CA(true, CanExport), ApplyImplAsync);
		}

		public override string ExpandType => "Expand_MonoblockExpand";

		protected override async Task FillEntriesAsync(CadWTDLPL lib)
		{
			var keyword = BalticCore.Instance.GetMonoblockKey();

			// The keyword is compared case-insensitively and the first matching text field wins.
			var field = lib.Item?.Fields?.TextFields?.FirstOrDefault(p => string.Equals(p.ShortName, keyword, System.StringComparison.OrdinalIgnoreCase));
			var choices = field?.Choices?.Select(static choice => choice.ShortName.Trim());

			var workTypes = lib.Item?.GetSortedWorkTypes();
			var materials = workTypes?
				.SelectMany(static p => p.GetMaterialsAssociated(null))
				.Distinct()
				.ToList();

			var filteredMaterialNames = new List<string>();

			// Do not split, obtain range when select KW.
			if (choices != null)
			{
				foreach (var choice in choices)
				{
					// "Color_" is six characters, so the Substring call below skips it.
					var index1 = choice.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
					if (index1 == -1)
						continue;
					
					// Found "Color_"
					var subString1 = choice.Substring(index1 + 6);

					// The material name is everything after the first underscore that follows the
					// colour. For "X_Color_Red_PMMA", subString1 is "Red_PMMA", index2 is 3 and
					// "PMMA" is kept.
					var index2 = subString1.IndexOf($"_", StringComparison.OrdinalIgnoreCase);
					if (index2 == -1)
						continue;

					// Found "_"
					filteredMaterialNames.Add(subString1.Substring(index2 + 1));
				}
			}

			// A material is added only if its short name case-insensitively equals one of the
			// names parsed from the choices.
			await AvailableMaterials.UIAddRangeAsync(materials?
				.Where(m => filteredMaterialNames.Any(f=>string.Equals(m.ShortName, f, StringComparison.OrdinalIgnoreCase))), true);
		}
		protected override async Task AfterChangingSelectedMaterialAsync()
		{
			var kwMaterial = SelectedMaterial.Value?.Data;
			
			var keyword = BalticCore.Instance.GetMonoblockKey();

			var field = CadWTDLPL.Instance.Item?.Fields?.TextFields?.FirstOrDefault(p => string.Equals(p.ShortName, keyword, System.StringComparison.OrdinalIgnoreCase));
			var choices = field?.Choices?.Select(static choice => choice.ShortName.Trim());

			var colors = new List<string>();

			// Do not split, obtain range when select KW.
			if (choices != null)
			{
				foreach (var choice in choices)
				{
					var index1 = choice.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
					if (index1 == -1)
						continue;

					// Found "Color_"
					var subString1 = choice.Substring(index1 + 6);

					// This finds the first "_<material>" after the colour. If no material is
					// selected, it searches for a bare "_".
					var index2 = subString1.IndexOf($"_{kwMaterial?.ShortName}", StringComparison.OrdinalIgnoreCase);
					if (index2 == -1)
						continue;

					// Found "_{ShortName of selected material}"
					var subString2 = subString1.Substring(index2 + 1);
					// The rest of the choice must equal the material exactly, so "Red_PMMA2" is
					// rejected for "PMMA". For "Red_PMMA", the colour is "Red".
					if (!string.Equals(subString2, kwMaterial?.ShortName, StringComparison.OrdinalIgnoreCase))
						continue;

					var subString3 = subString1.Substring(0, index2);
					colors.Add($"{subString3}");
				}
			}

			await Colors.UIAddRangeAsync(colors, true);

			// The first colour is preselected. With no colours, the previous selection is left as
			// it is.
			if(colors.Any())
				SelectedColor.Set(colors.FirstOrDefault());
		}

		// Apply //

		public IRelayCommand ApplyCmd { get; }
		
		private async Task ApplyImplAsync()
		{
			// With colour "Red" and material "PMMA", the token is "Color_Red_PMMA".
			var expand = SelectedMaterial.Value?.Data?.ShortName;
			var color = SelectedColor.Value;
			// This rebuilds the choice token from the selected colour and material. The lookups
			// below take the first choice that ends with this token.
			var setMonoblock = "Color_" + color + "_" + expand;
			
			var lib = CadWTDLPL.Instance;
			// The library is loaded before the field lookup, because this path does not receive it
			// as an argument.
			await lib.LoadOnceAsync();

			var keyword = BalticCore.Instance.GetMonoblockKey();

			var field = lib.Item?.Fields?.TextFields?.FirstOrDefault(p => string.Equals(p.ShortName, keyword, System.StringComparison.OrdinalIgnoreCase));

			// Set RatioChoice here.
			DataManager.Instance.AddData(EDataManagerDataType.MonoRatio, field?.Choices.FirstOrDefault(p => p.ShortName.Trim().EndsWith(setMonoblock, System.StringComparison.OrdinalIgnoreCase))?.ShortName);
			// Both entries receive the same choice name, or null when the field or a matching
			// choice is absent.
			DataManager.Instance.AddData(EDataManagerDataType.MonoColorRatio, field?.Choices.FirstOrDefault(p => p.ShortName.Trim().EndsWith(setMonoblock, System.StringComparison.OrdinalIgnoreCase))?.ShortName);
			
			// To set the whole UI expanded panel.
			await OnChangeSelectedMaterialAsync();

			// The rebuilt token is passed on to SelectMaterialAsync.
			await SelectMaterialAsync(setMonoblock);
		}

	}
}
