/*
 * Gives tool view models an "apply" step that runs the subclass's ProcessAsync, remembers whether
 * it succeeded in the Applied flag, and writes that flag to history under the "applied" key. When
 * history is restored, the flag is read back and processing is run again rather than results being
 * loaded, so a failed rerun clears the flag. ApplyViewModelBaseWithPolylines also hashes the
 * parameter values and any registered properties. It records the hash used at the last successful
 * apply, and CanApply stays true while the current hash differs from that recorded one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Core.Algorithm;
using Dental.VisLibPP.XMLUtils;

using HashCode = Dental.VisLibPP.Core.Algorithm.HashCode;

#nullable enable

namespace Dental.CAD.ViewModels.BaseClasses
{
    /// <summary>
    /// Base class for implementing apply-behaviour.
    /// </summary>
    public abstract class ApplyViewModelBase : ToolViewModelBase
    {
        private const string TagApplied = "applied";

        #region Private Fields
        /// <summary>
        /// Set from the result of ProcessAsync in ApplyAsync, cleared whenever the tool is shown
        /// outside a history restore, and persisted through CollectOptionalParameters.
        /// </summary>
        protected bool Applied;
        #endregion

        #region Protected Abstract Methods
        protected abstract Task<bool> ProcessAsync();
        #endregion

        #region Public Methods
        protected ApplyViewModelBase(CtorArgs args) : base(args)
        {
        }

        protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
        {
            base.CollectOptionalParameters(parameters);

            parameters.AddOrReplaceNoCase(TagApplied, Applied);
        }

        protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            // The flag read here decides below whether processing is repeated; false is passed as
            // the fallback value.
            e.ParseSafely(TagApplied, out Applied, false, Conversions.AsBool);

            if (Applied)
            {
                // The result is rebuilt by running processing again, so a failure must clear the
                // flag to keep later history entries from claiming an applied state.
                if (!await ProcessAsync())
                    Applied = false;
            }

            // Runs whether or not anything was applied, so subclasses can refresh their display
            // after every restore.
            await AfterApplyAsync();
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            // During a history restore, RestoreToolStateAsync sets Applied, so resetting it here
            // would discard the restored state.
            if (show && !HistoryManager.Instance.IsRestoring)
            {
                Applied = false;
                await AfterApplyAsync();
            }
            await base.OnVisibilityChanged(show);
        }
        #endregion

        #region Protected Methods
        protected async Task<bool> ApplyAsync()
        {
            // History is only saved below when processing succeeds, so a failed apply leaves no
            // new history entry.
            Applied = await ProcessAsync(); ;
            await AfterApplyAsync();

            // Save state after successful application.
            if (Applied) await SaveHistoryAsync();

            return Applied;
        }

        protected virtual Task SaveHistoryAsync() => Task.CompletedTask;

        protected virtual Task AfterApplyAsync() => Task.CompletedTask;
        #endregion
    }

    /// <summary>
    /// Base clas for implementing apply-behaviour with modification/reset detection plus optional polylines
    /// </summary>
    public abstract class ApplyViewModelBaseWithPolylines : ViewModelWithPolylines
    {

        #region Public Constants
        public const string TagApplied = "applied";
        /// <summary>
        /// Storage of parameters hash code in history.
        /// </summary>
        public const string TagParametersHashCode = "ParametersHashCode";
        #endregion

        #region Private Fields
        private readonly Property<int> _currentParametersHashCode;
        /// <summary>
        /// Hash recorded at the last successful apply; null means nothing applied, which keeps
        /// CanApply true because a null never equals an int hash.
        /// </summary>
        private readonly Property<int?> _usedParametersHashCode;
        private readonly List<IProperty> _hashed = new();
        #endregion

        #region Protected Fields
        protected bool Applied;
        /// <summary>
        /// Combined hash of the properties registered through AddHashCode, recomputed automatically
        /// when any of them changes.
        /// </summary>
        private readonly Property<int> _propertiesHashCode;
        #endregion

        #region Public Read-only fields
        /// <summary>
        /// Can-Apply property for binding to UI.
        /// It is established, whether can and whether should apply.
        /// </summary>
        public readonly UIPropertyS<bool> CanApply;
        #endregion

        #region Protected Abstract Methods
        protected abstract Task<bool> ProcessAsync();
        #endregion

        #region Protected Methods
        protected ApplyViewModelBaseWithPolylines(CtorArgs args) : base(args)
        {
            _propertiesHashCode = new(AutoCompute.Get<int>(HashCodeEvaluator));
            // Note that here this reuses the optional value change detection from properties + combine them.
            _currentParametersHashCode = new(AutoCompute.Get(_propertiesHashCode, (_) => ComputeParametersHashCode()));
            _usedParametersHashCode = new(null);
            // Example: current hash 42 and used null gives true; after a successful apply, used
            // becomes 42 and it turns false; editing a parameter so the hash becomes 57 makes it
            // true again.
            CanApply = new(UID(nameof(CanApply)),
                UIAutoCompute.Get(_currentParametersHashCode, _usedParametersHashCode, (a, b) => a != b));
        }

        public override void AfterInitialization()
        {
            base.AfterInitialization();

            foreach (var item in Parameters)
            {
                // Parameter values do not feed the auto-computed hash, so each parameter change
                // triggers a manual recompute; the handlers only cover the Parameters present at
                // this point.
                item.ValueChanged += (_, _) => UpdateParametersHashCode();
            }
        }

        protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
        {
            base.CollectOptionalParameters(parameters);

            parameters.AddOrReplaceNoCase(TagApplied, Applied);
            // Stored so a restore can mark the restored parameters as already applied.
            parameters.AddOrReplaceNoCase(TagParametersHashCode, _usedParametersHashCode.Value);
        }

        protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            e.ParseSafely(TagApplied, out Applied, false, Conversions.AsBool);
            e.ParseSafely(TagParametersHashCode, out int? hashCode, Conversions.AsInt32);

            if (Applied)
            {
                if (!await ProcessAsync())
                {
                    Applied = false;
                    // A failed rerun clears the used hash so CanApply becomes true again.
                    _usedParametersHashCode.Set(default, false, true, true);
                }
                else
                {
                    _usedParametersHashCode.Set(hashCode, false, true, true);
                }
            }
            else
                _usedParametersHashCode.Set(default, false, true, true);

            // Recomputes the current hash from the restored parameter values so CanApply compares
            // against them.
            UpdateParametersHashCode();
        }

        protected async Task<bool> ApplyAsync()
        {
            UpdateParametersHashCode();
            // Captured before awaiting processing, so any parameter change made during the await
            // stays marked as not applied.
            int targetHashCode = _currentParametersHashCode.Value;
            Applied = await ProcessAsync(); ;
            if (Applied)
                _usedParametersHashCode.Set(targetHashCode, false, true, true);
            return Applied;
        }
        #endregion

        #region Public Methods
        protected void UpdateParametersHashCode()
        {
            _currentParametersHashCode.Set(ComputeParametersHashCode(), false, true, true);
        }

        /// <summary>
        /// Joins every parameter's neutral string value with ';', takes a deterministic hash of
        /// that text and combines it with the registered-property hash.
        /// </summary>
        protected virtual int ComputeParametersHashCode() =>
            HashCode.JoinHashCodes(string.Join(';', Parameters.Select(static p => p.NeutralStringValue))
                .GetDeterministicHashCode(), _propertiesHashCode.Value);

        protected void AddHashCode(IProperty? b)
        {
            if (b is null) return;

            // Removing any earlier entry first keeps each property listed once in the hash input.
            _hashed.RemoveAll(x => x == b);

            _hashed.Add(b);

            b.AddDependentProperty(_propertiesHashCode);
            _propertiesHashCode.UpdateSelfAndDependent();
        }

        /// <summary>
        /// Unhooks every registered property and recomputes the property hash, which also updates
        /// the current hash and CanApply through the dependency.
        /// </summary>
        protected void ClearHashCodes()
        {
            foreach (var item in _hashed)
            {
                item.RemoveDependentProperty(_propertiesHashCode);
            }
            _hashed.Clear();
            _propertiesHashCode.UpdateSelfAndDependent();
        }

        int HashCodeEvaluator() => HashCodes.Create([.. _hashed.Select(static (p) => (object)p.GetValueHash())]).NiceHashCode;
        #endregion
    }
}
