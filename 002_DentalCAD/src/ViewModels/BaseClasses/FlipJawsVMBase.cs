using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Core.Algorithm;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;

#nullable enable

namespace Dental.CAD.ViewModels.BaseClasses
{
    /// <summary>
    /// Prepared settings for flip-control GUI and jaws visibility per flip-jaw state.
    /// </summary>
    public class FlipJawsVMBase : FlipControlledVMBase<eDentalObject>
    {
        #region Public Constants
        public const string TagIndex = "Index";
        #endregion

        readonly ObservableCollection<eDentalObject> _jawGroups = new();

        public FlipJawsVMBase(CtorArgs args) : base(args)
        {

        }

        protected override ObservableCollection<eDentalObject> GetAdapterDataOnce() => _jawGroups;

        /// <summary>
        /// This callback updates visibility of jaws by <paramref name="selValue"/>.
        /// Alternative, e.g. <see cref="ToolViewModelBase"/>, to lazy-updates.
        /// </summary>
        protected override async Task AdapterCallbackImplAsync(eDentalObject selValue, int selIndex)
        {
            // Collects the renderers for input slot items and tool objects, then refreshes them so
            // GetStyle applies the newly selected jaw's opacity.
            D3DApp target = App.Current.D3DMain;

            List<RendererBase> rs = new();
            foreach (eDentalObject o in GetAllInputSlotItems())
            {
                RendererBase? r = target.GetRenderer<RendererBase>(o);
                if (r is not null)
                    rs.Add(r);
            }
            foreach (eToolObject o in ToolObjectsToRender)
            {
                RendererBase? r = target.GetRenderer<RendererBase>(o);
                if (r is not null)
                    rs.Add(r);
            }
            foreach (RendererBase r in rs)
            {
                await r.RefreshToStyle(null, false);
            }
            eDentalObject sMode = Adapter.SelectedItem.Value;

            // Also, ensure that this object could be visible regardles flip-mode which may be incompatible.
            HideObjectsOnOrientation.Set(sMode.IsNull() && CanHideOnOrientation, false, true, true);
            await OnFlipAsync();
        }

        /// <summary>
        /// This sealed override delegates to the implementation for each render-object jaw-related manipulation - using <see cref="Style.Opacity"/>.
        /// If <see cref="DisableFlipping"/> is <see langword="true"/>, the jaw-manipulation is prohibited.
        /// </summary>
        /// <returns>
        /// Not <see langword="null"/> value from the delegate. The jaw related manipulation takes the appropriate place.
        /// </returns>
        public sealed override Style? GetStyle(RendererBase r)
        {
            // When the rendered object is NONE, falls back to its reference object. An upper
            // object is hidden while lower is selected, and a lower object while upper is
            // selected. The NONE mode leaves both visible.
            if (GetRefinedStyle(r) is not Style style)
                return null;
            eDentalObject renderedItem = r?.CurrentDentalObject ?? eDentalObject.Null;
            if (renderedItem.IsNull())
                renderedItem = r?.ReferenceDentalObject ?? eDentalObject.Null;
            eDentalObject selectedItem = Adapter.SelectedItem.Value;
            if (renderedItem.IsUpper() && selectedItem.IsLower() && !DisableFlipping)
                style.Opacity = 0f;
            if (renderedItem.IsLower() && selectedItem.IsUpper() && !DisableFlipping)
                style.Opacity = 0f;
            return style;
        }


        /// <inheritdoc cref="GetStyle(RendererBase)"/>
        public sealed override Style? GetStyle(eDentalObject o)
        {
            if (GetRefinedStyle(o) is not Style style)
                return null;
            eDentalObject renderedItem = o;
            eDentalObject selectedItem = Adapter.SelectedItem.Value;
            if (renderedItem.IsUpper() && selectedItem.IsLower() && !DisableFlipping)
                style.Opacity = 0f;
            if (renderedItem.IsLower() && selectedItem.IsUpper() && !DisableFlipping)
                style.Opacity = 0f;
            return style;
        }

        /// <inheritdoc cref="GetStyle(RendererBase)"/>
        public sealed override Style? GetStyle(int slot, eDentalObject o)
        {
            if (GetRefinedStyle(slot, o) is not Style style)
                return null;
            eDentalObject renderedItem = o;
            eDentalObject selectedItem = Adapter.SelectedItem.Value;
            if (renderedItem.IsUpper() && selectedItem.IsLower() && !DisableFlipping)
                style.Opacity = 0f;
            if (renderedItem.IsLower() && selectedItem.IsUpper() && !DisableFlipping)
                style.Opacity = 0f;
            return style;
        }

        /// <inheritdoc cref="GetStyle(RendererBase)"/>
        public sealed override Style? GetStyle(eToolObject o)
        {
            if (GetRefinedStyle(o) is not Style style)
                return null;
            // Only the jaw tool objects map to a jaw. All other tool objects map to NONE and are
            // never hidden by flipping.
            eDentalObject renderedItem = o switch
            {
                eToolObject.LowerJaw => eDentalObject.Lower_Jaw_UMesh,
                eToolObject.UpperJaw => eDentalObject.Upper_Jaw_UMesh,
                _ => eDentalObject.Null,
            };
            eDentalObject selectedItem = Adapter.SelectedItem.Value;
            if (renderedItem.IsUpper() && selectedItem.IsLower() && !DisableFlipping)
                style.Opacity = 0f;
            if (renderedItem.IsLower() && selectedItem.IsUpper() && !DisableFlipping)
                style.Opacity = 0f;
            return style;
        }

        /// <summary>
        /// Just a convenience overriding of <see cref="FlipControlledVMBase{T}.AdapterText"/>.
        /// </summary>
        protected override string AdapterText(eDentalObject selValue, int selIndex, int _)
        {
            if (selValue.IsLower())
                return Resources.GetString("FlipJaws_Label_Lower");
            else if (selValue.IsUpper())
                return Resources.GetString("FlipJaws_Label_Upper");
            else
                return Resources.GetString("FlipJaws_Label_All");
        }

        public override bool AllowReiteration => false;
        public override bool AllowNoSelection => false;

        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);
            bool hasLower = false;
            bool hasUpper = false;
            foreach (eDentalObject o in GetAllInputSlotItems())
            {
                if (o.IsLower())
                    hasLower = true;
                if (o.IsUpper())
                    hasUpper = true;
            }
            foreach (eDentalObject o in AdditionalObjects)
            {
                if (o.IsLower())
                    hasLower = true;
                if (o.IsUpper())
                    hasUpper = true;
            }
            // Offers single-jaw modes only when both jaws are present, and leaves out a jaw whose
            // antagonist condition is set. NONE ("all") is always added last, so the list is never
            // empty.
            List<eDentalObject> groups = new();
            if (hasUpper & hasLower)
            {
                if (!DataManager.Instance.GetConditionValue("antagonistlowerjaw"))
                {
                    groups.Add(eDentalObject.Lower_Jaw_UMesh);
                }
                if (!DataManager.Instance.GetConditionValue("antagonistupperjaw"))
                {
                    groups.Add(eDentalObject.Upper_Jaw_UMesh);
                }
            }
            if (DisableFlipping)
                groups.Clear();
            groups.Add(eDentalObject.Null);
            await _jawGroups.SyncCollectionAsync(groups);
            // Index 0 selects the first single-jaw mode when one exists, and otherwise "all".
            await Adapter.SelectedIndex.SetAsync(0, true, true, true);
        }
        #region Optional Adaptation
        /// <summary>
        /// To keep flip-jaw controller inactive.
        /// </summary>
        protected virtual bool DisableFlipping => false;
        /// <summary>
        /// To keep opacity control out of <see cref="HideObjectsOnOrientation"/>'s business.
        /// Be carefull with the actual visibility of relevant objects.
        /// </summary>
        protected virtual bool CanHideOnOrientation => true;
        /// <summary>
        /// On each <see cref="OnVisibilityChanged(bool)"/>:
        /// if this methid-obtained collection does contain upper or lower item,
        /// then the flip-control decides what to control, either upper or lower.
        /// </summary>
        protected virtual IEnumerable<eDentalObject> AdditionalObjects => Array.Empty<eDentalObject>();

        /// <summary>
        /// Let's user to extend <see cref="GetStyle(RendererBase)"/>.
        /// </summary>
        public virtual Style? GetRefinedStyle(RendererBase r) => base.GetStyle(r);

        /// <inheritdoc cref="GetRefinedStyle(RendererBase)"/>
        public virtual Style? GetRefinedStyle(eDentalObject o) => base.GetStyle(o);
        /// <inheritdoc cref="GetRefinedStyle(RendererBase)"/>
        public virtual Style? GetRefinedStyle(int slot, eDentalObject o) => base.GetStyle(slot, o);
        /// <inheritdoc cref="GetRefinedStyle(RendererBase)"/>
        public virtual Style? GetRefinedStyle(eToolObject o) => base.GetStyle(o);

        /// <summary>
        /// Will be called when the GUI is switched (when the flip-control is switched).
        /// May be overriden to get events about such a flip-control changes.
        /// </summary>
        public virtual Task OnFlipAsync() => Task.CompletedTask;

        #endregion

        #region History

        /// <summary>
        /// The only stored value is the selected flip index.
        /// </summary>
        protected Dictionary<string, object>? CollectParameters()
        {
            Dictionary<string, object>? parameters = new()
            {
                { TagIndex, AdapterSelectedIndex.ReadonlyValue }
            };
            return parameters;
        }

        protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            await base.RestoreToolStateAsync(e);

            // A missing index restores to 0. The restore runs after the base restore, so the
            // groups from the visibility change are already in place.
            e.ParseSafely(TagIndex, out int index, 0, Conversions.AsInt);

            await Adapter.SelectedIndex.SetAsync(index, false, true, true);
        }
        #endregion
    }
}
