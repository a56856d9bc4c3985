/*
 * Holds the shared selection state for choosing external programs per work type: a CAD, a scanner,
 * a model creator and a CAM, each with a "make default" flag. The scanner, model-creator and CAM
 * lists are loaded lazily on first read and then cached. The constructor creates all selection and
 * flag properties, then the default-button text, and then calls one of two virtual init hooks.
 * Derived classes supply the real behavior by overriding the init hooks and the four
 * store-as-default methods.
 */
using Dental.Utils.Core;
using Dental.Utils.DataServices;
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.Models;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.Utils.WorkTypes.Json;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.ViewModels
{
  public class ExternalSoftwareViewModelBase : ContentBoxViewModelBase
  {
    protected WorkType _selectedWorkType;

    public virtual WorkType SelectedWorkType
    {
      get => _selectedWorkType;
      set => Set(ref _selectedWorkType, value);
    }

    protected List<WorkType> _workTypes;
    public List<WorkType> WorkTypes { get => _workTypes; set => Set(ref _workTypes, value); }

    public readonly UIPropertyC<ExternalProgramModel> SelectedCAD;
    protected List<ExternalProgramModel> _availableCADsForWorktype;
    /// <summary>
    /// Unlike the scanner and model-creator lists, this getter never fills its field, so it returns
    /// whatever the field currently holds, which may be null.
    /// </summary>
    public virtual List<ExternalProgramModel> AvailableCADSForWorkType => _availableCADsForWorktype;
    protected List<ExternalProgramModel> _availableScanners;
    public List<ExternalProgramModel> AvailableScanners
    {
      // The sorted list is built once through ??= and reused, so later changes in the data service
      // do not show up here.
      get => _availableScanners ??= [.. ExternalProgramsDataService.Instance.AvailableScannerPrograms.OrderBy(o => o.DisplayName.Value)];
    }
    protected List<ExternalProgramModel> _availableModelCreators;
    public List<ExternalProgramModel> AvailableModelCreators
    {
      get => _availableModelCreators ??= [.. ExternalProgramsDataService.Instance.AvailableModelCreatorPrograms.OrderBy(o => o.DisplayName.Value)];
    }
    protected List<CAM> _availableCAMs;
    public List<CAM> AvailableCAMs
    {
      get
      {
        // The CAM list is also filled on first read only and returned unchanged after that.
        if (_availableCAMs is null)
        {
          _availableCAMs = [];
          _availableCAMs.AddRange(LibraryLoader.Current.CamLibrary.Cams(true));
        }
        return _availableCAMs;
      }
    }

    public readonly UIPropertyC<ExternalProgramModel> SelectedScanner;
    public readonly UIPropertyC<ExternalProgramModel> SelectedModelCreator;
    public readonly UIPropertyC<CAM> SelectedCAM;

    public readonly UIPropertyS<bool> MakeCADDefault;
    public readonly UIPropertyS<bool> MakeScannerDefault;
    public readonly UIPropertyS<bool> MakeModelCreatorDefault;
    public readonly UIPropertyS<bool> MakeCAMDefault;

    public UIPropertyC<string> MakeDefaultText;

    public ExternalSoftwareViewModelBase() : this(null)
    {
    }

    public ExternalSoftwareViewModelBase(List<WorkType> workTypes)
    {
      SelectedCAD = new UIPropertyC<ExternalProgramModel>(UID(), null);
      SelectedScanner = new UIPropertyC<ExternalProgramModel>(UID(), null);
      SelectedModelCreator = new UIPropertyC<ExternalProgramModel>(UID(), null);
      SelectedCAM = new UIPropertyC<CAM>(UID(), null);
      MakeCADDefault = new UIPropertyS<bool>(UID());
      MakeScannerDefault = new UIPropertyS<bool>(UID());
      MakeModelCreatorDefault = new UIPropertyS<bool>(UID());
      MakeCAMDefault = new UIPropertyS<bool>(UID());
      // InitMembers runs before the hooks below, so MakeDefaultText already exists when an
      // override runs.
      InitMembers();

      // A null list selects OnInit, while any non-null list, even an empty one, goes to
      // OnInitWithWorkTypes. These virtual calls run before a derived constructor body, so
      // overrides cannot rely on state that the body sets.
      if (workTypes == null)
        OnInit();
      else
        OnInitWithWorkTypes(workTypes);
    }

    private void InitMembers()
    {
      MakeDefaultText = new UIPropertyC<string>(UID(), new UIPropertyCA<string>(null, Resources.GetString("MakeDefault_Content")));
    }

    protected virtual void OnInit()
    {
    }

    protected virtual void OnInitWithWorkTypes(List<WorkType> workTypes)
    {
      WorkTypes = workTypes;
    }

    /// <summary>
    /// All four store methods are empty here and do nothing unless a derived class overrides them.
    /// </summary>
    public virtual void StoreSelectedCadAsDefault()
    {
    }

    public virtual void StoreSelectedScannerAsDefault()
    {
    }

    public virtual void StoreSelectedModelCreatorAsDefault()
    {
    }

    public virtual void StoreSelectedCAMAsDefault()
    {
    }
  }
}
