using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.VisLibPP.Core;

#nullable enable

namespace Dental.CAD.ViewModels.BaseClasses
{
    /// <summary>
    /// Base class for ViewModels with <see cref="FlipControlAdapter{T}"/>.
    /// </summary>
    public abstract class FlipControlledVMBase<T> : ToolViewModelBase
        , IFlipControlledVM
    {
        #region Public Read-only Fields
        /// <summary>
        /// Adapter connecting flip-control with implemetation-related collection of items (modes) to work with.
        /// </summary>
        public readonly FlipControlAdapter<T> Adapter;

        /// <summary>
        /// Utility to handle when <see cref="VerifiedEverything"/> is acting.
        /// </summary>
        readonly ObservableCollection<int> _verifiedIndices = new();

        /// <summary>
        /// Utility to handle "apply to all" behaviour.
        /// Can be controlled externally by <see cref="VerifyAllAsync"/>.
        /// </summary>
        public readonly UIPropertyS<bool> VerifiedEverything;
        #endregion

        #region Protected Abstract Methods
        /// <summary>
        /// Supply the data to be used as modes of the control.
        /// This method is called ONLY ONCE when the adapter is initialized. The data supplier shouldn't change afterwards.
        /// 
        /// In contrast, changes in each item in collection will reflect into the GUI
        /// IF that particular item does implement INotifyPropertyChanged and invokes the related event accordingly.
        /// </summary>
        protected abstract ObservableCollection<T> GetAdapterDataOnce();

        /// <summary>
        /// Implementation related callback usable for operating the object(s) during the GUI-flip (chnage of mode).
        /// Please, do not use it for any logic checks or to compute new stuff. These operations belong to direct setters of properties system.
        /// </summary>
        protected abstract Task AdapterCallbackImplAsync(T selValue, int selIndex);

        /// <summary>
        /// Supply text for displaying on the flip control.
        /// It is recommended to use "tr" notation (e.g. {tr: OverlappingAnalysis_Mode_RestsAdaptation}).
        /// This method will be called when the mode flips AND when switch-ability changes, so that we can display "X of y".
        /// The text supplier does not need to implement any particular INotifyPropertyChanged-like behaviour.
        /// </summary>
        protected abstract string AdapterText(T selValue, int selIndex, int maxIndex);

        public abstract bool AllowReiteration { get; }
        public abstract bool AllowNoSelection { get; }
        #endregion

        #region Protected Constructor
        /// <summary>
        /// Constructor intended to be called by the child class with filled mode collection per derivation.
        /// </summary>
        protected FlipControlledVMBase(CtorArgs args) : base(args)
        {
            // GetAdapterDataOnce is a virtual call made from the base constructor, so derived
            // fields used by it must be initialized inline rather than in the derived constructor.
            Adapter = new(GetAdapterDataOnce(), AdapterCallbackAsync, AdapterText);
            // Out-of-range indices pass the default item to AdapterText, and maxIndex is given as
            // -1.
            Translator = new((index) => AdapterText(index >= 0 && index < Adapter.Items.Count ? Adapter.Items[index] : default!, index, -1));
            AdapterMaxIndex = Adapter.MaxIndex;
            AdapterTextLabel = Adapter.Text;
            AdapterSelectedIndex = Adapter.SelectedIndex;
            CanSwitch = Adapter.CanSwitch;

            // A public redundant control to reflect the items-amount state.
            ContainsMultipleItems = new(UID(nameof(ContainsMultipleItems)));
            // Mirrors the adapter's item-count state one way into the public property.
            new PropertyOneWaySetter<bool>(Adapter.ItemsCW.ContainsMultipleItems, ContainsMultipleItems);

            var verifiedCW = new CollectionWatcher<int>(_verifiedIndices);
            // Everything counts as verified once the number of recorded indices reaches
            // AdapterMaxIndex. For example, with 3 modes, visiting indices 0, 1 and 2 sets it
            // true. Each index is recorded only once.
            VerifiedEverything = new(UID(nameof(VerifiedEverything)),
                UIAutoCompute.Get<bool, int, int>(verifiedCW.Count, AdapterMaxIndex, (has, must) => has >= must));
        }

        async Task AdapterCallbackAsync(T selValue, int selIndex)
        {
            // Index -1 means no selection and is not recorded as verified.
            if (-1 != selIndex && !_verifiedIndices.Contains(selIndex)) await _verifiedIndices.UIAddAsync(selIndex);
            await AdapterCallbackImplAsync(selValue, selIndex);
        }
        #endregion

        #region IFlipControlledVM members
        public ISyncPropertyByType<int> AdapterMaxIndex { get; }
        public ISyncPropertyByType<string> AdapterTextLabel { get; }
        public IAsyncPropertyByType<int> AdapterSelectedIndex { get; }

        public UIPropertyS<bool> ContainsMultipleItems { get; }
        public UIPropertyS<bool> CanSwitch { get; }
        public void AddCanSwitchCondition(IPropertyByType<bool> b) => Adapter.AddCondition(b);
        public void AddCanSwitchCondition(IPropertyByType<bool?> b) => Adapter.AddCondition(b);
        public void ClearCanSwitchConditions() => Adapter.ClearConditions();
        #endregion

        #region ToolViewModelBase members
        public override async Task OnShowAsync()
        {
            await base.OnShowAsync();
            // Verification starts over each time the tool is shown.
            await _verifiedIndices.UIClearAsync();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The intended way to operate with <see cref="VerifiedEverything"/>.
        /// </summary>
        public Task VerifyAllAsync()
        {
            // Marks indices 0 to AdapterMaxIndex-1 as verified. For example, a maximum of 3 gives
            // 0, 1 and 2.
            int[] verI = Enumerable.Range(0, AdapterMaxIndex.ReadonlyValue).ToArray();
            return _verifiedIndices.SyncCollectionAsync(verI);
        }

        public FlipControlTranslator Translator { get; }
        /// <summary>
        /// Implementation dependent request to update text on the flip-control.
        /// </summary>
        public void UpdateText() => Adapter.UpdateText();
        #endregion
    }
}
