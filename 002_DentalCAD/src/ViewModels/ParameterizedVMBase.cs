/*
 * Keeps a registry of value parameters for a view model, plus an exposed subset in Parameters for
 * display. Other ParameterizedVMBase instances can be attached so their parameters are saved,
 * restored, reset and held off together with this one's. Restore and reset lock every parameter
 * before applying values, then resend events and unlock.
 */
using System.Collections.ObjectModel;
using System.Text;
using Dental.CAD.Messages;
using Dental.Utils;
using Dental.Utils.Parameters;
using Dental.VisLib;

namespace Dental.CAD.ViewModels;

/////////////////////////////////////////////////////////////////////////////////////////////////
//
// Class ParameterizedVMBase
// =====
#region Class ParametrizableVMBase
public abstract class ParameterizedVMBase : SizeableVMBase
{
    /// <summary>
    /// Only parameters registered with expose set appear here; _allParameters holds every
    /// registered one.
    /// </summary>
    public ObservableCollection<IValueParameter> Parameters = new();
    private readonly List<IValueParameter> _allParameters = new();
    private readonly List<ParameterizedVMBase> _attached = new();
    protected ParameterizedVMBase() { }

    protected void AttachVM(ParameterizedVMBase vm)
    {
        _attached.Add(vm);
    }

    protected void RegisterParameter(IValueParameter p, bool expose = false)
    {
        // Removing before adding keeps each parameter at most once and moves a re-registered one
        // to the end, which changes its position in the saved string.
        _allParameters.Remove(p);
        _allParameters.Add(p);
        if (expose)
        {
            Parameters.UIAdd(p);
        }
    }
    protected void DeregisterParameter(IValueParameter p, bool expose = false)
    {
        _allParameters.Remove(p);
        if (expose) Parameters.UIRemove(p);
    }

    private IReadOnlyList<IValueParameter> GetAllParameters()
    {
        // With nothing attached the own list is returned as is. Otherwise a new list holds this
        // model's parameters first, then each attached model's, gathered recursively.
        if (!_attached.Any()) return _allParameters;
        var tmp = _allParameters.ToList();
        foreach (ParameterizedVMBase vm in _attached)
            tmp.AddRange(vm.GetAllParameters());
        return tmp;
    }

    public string SaveAllParameters()
    {
        StringBuilder sb = new();
        IReadOnlyList<IValueParameter> all = GetAllParameters();
        foreach (IValueParameter p in all)
        {
            // Each parameter's Save output is appended without a separator, in the order
            // GetAllParameters returns.
            _ = sb.Append(p.Save());
        }
        return sb.ToString();
    }
    protected async Task<bool> RestoreAllParametersAsync(RestoreToolStateMessage e)
    {
        IReadOnlyList<IValueParameter> all = GetAllParameters();
        foreach (IValueParameter p in all)
        {
            p.Lock();
        }
        // ToDictionary keys by Name, so two parameters with the same name across this and attached
        // models throw an ArgumentException here.
        bool complete = await VisLib.Extensions.RestoreParametersAsync(all.ToDictionary(p => p.Name), e.ParamData);
        foreach (IValueParameter p in all)
        {
            p.ResendEvents();
        }
        foreach (IValueParameter p in all)
        {
            p.Unlock();
        }
        return complete;
    }
    protected async Task ResetAllParametersAsync()
    {
        IReadOnlyList<IValueParameter> all = GetAllParameters();
        foreach (IValueParameter p in all)
        {
            p.Lock();
        }
        // Unlike restore, each parameter is unlocked and resends right after its own reset, while
        // later ones are still locked.
        foreach (IValueParameter param in all)
        {
            await param.ResetToDefaultAsync(true);
            param.Unlock();
            param.ResendEvents();
        }
    }
    protected async Task HoldOffParametersAsync()
    {
        IReadOnlyList<IValueParameter> all = GetAllParameters();
        foreach (IValueParameter p in all)
        {
            // HoldOffAsync calls are awaited one after another, never in parallel.
            await p.HoldOffAsync();
        }
    }
}
#endregion Class ParametrizableVMBase
