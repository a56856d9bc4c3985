/*
 * View model for a palate tool with three thickness parameters: posterior palatal seal, relief
 * zones and torus palatinum. Each parameter takes its default from SettingsManager, gets a
 * millimetre unit and is registered with the base class. Applying runs the base ApplyAsync under a
 * busy message and, on success, records a history entry built from the three values.
 */
using Dental.VisLibPP.Application3D;
using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Parameters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels
{
  /// <summary>
  /// ViewModel for the Posterior Palatal Seal and Relief Zone UJ tool.
  /// </summary>
  public class PosteriorPalatalSealAndReliefZoneUJViewModel : ReliefZoneViewModelBase
  {
    /// <summary>
    /// Appended to DefaultPrefix(args) to build each parameter's identifier.
    /// </summary>
    public const string TagPPS = "@PosteriorPalatalSeal_A_Line";
    public const string TagReliefZones = "@PosteriorPalatalSeal_Relief_Zones";
    public const string TagTP = "@PosteriorPalatalSeal_Torus_Palatinum";

    private readonly SingleRangeParameter _ppsThicknessParameter;
    private readonly SingleRangeParameter _reliefThicknessParameter;
    private readonly SingleRangeParameter _torusThicknessParameter;

    public PosteriorPalatalSealAndReliefZoneUJViewModel() : this(CtorArgs.Default)
    {
    }

    public PosteriorPalatalSealAndReliefZoneUJViewModel(CtorArgs args) : base(args)
    {
      var unit = Resources.GetString("Unit_MM");
      var isPlayMode = Resources.AppModeProperty.Value == EAppMode.Play;

      var ppsDefault = SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.DentureBorder_PosteriorPalatalSealThickness, this);
      // Unlike the relief and torus parameters, which take 0 and 3, this one takes -3 and 0.
      _ppsThicknessParameter = new SingleRangeParameter(DefaultPrefix(args) + TagPPS, ppsDefault, -3, isPlayMode ? 0 : 0, 1, 0.1f)
      {
        Unit = unit
      };
      RegisterParameter(_ppsThicknessParameter, true);

      var reliefDefault = SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.DentureBorder_ReliefAreas, this);
      _reliefThicknessParameter = new SingleRangeParameter(DefaultPrefix(args) + TagReliefZones, reliefDefault, 0, 3, 1, 0.1f)
      {
        Unit = unit
      };
      RegisterParameter(_reliefThicknessParameter, true);

      var torusDefault = SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.DentureBorder_TorusPalatinum, this);
      _torusThicknessParameter = new SingleRangeParameter(DefaultPrefix(args) + TagTP, torusDefault, 0, 3, 1, 0.1f)
      {
        Unit = unit
      };
      RegisterParameter(_torusThicknessParameter, true);
    }

    public override void ResetToStandardView()
    {
      base.ResetToStandardView();
      // Set after the base reset so the front view replaces whatever preferred view the base
      // chose.
      PreferredView = D3DApp.EViewProjection.FrontView;
    }

    public override void AfterInitialization()
    {
      base.AfterInitialization();
      GetNameAndIcon("ButtonSymbol_ReliefZone");
    }

    protected override async Task ApplyClickAsync()
    {
      // The using block ends the busy message on every exit path, including a false result or an
      // exception from ApplyAsync.
      using (new BusyMessage.RegionByResource("MessageCalcReliefs"))
      {
        // A history entry is recorded only when ApplyAsync reports success.
        if (await ApplyAsync())
        {
          // The order seal, relief, torus is the order in which the values are passed to the
          // resource string formatter.
          var parameterValues = new List<float>
          {
            _ppsThicknessParameter.Value,
            _reliefThicknessParameter.Value,
            _torusThicknessParameter.Value
          };
          var historyString = Dental.Utils.Extensions.FormatResourceStringWithValues("HistoryItem_Posterior_Palatal_Seal_Design", parameterValues);

          await HistoryManager.AddHistoryItemAsync(this, historyString);
        }
      }
    }
    
    /// <summary>
    /// The array is laid out seal, relief, relief, torus; for example, seal -1, relief 0.5 and
    /// torus 1 give [-1, 0.5, 0.5, 1].
    /// </summary>
    protected override float[] GetParameterValues()
    {
      return
      [
        _ppsThicknessParameter.Value,
        _reliefThicknessParameter.Value,
        _reliefThicknessParameter.Value,
        _torusThicknessParameter.Value
      ];
    }
  }
}
