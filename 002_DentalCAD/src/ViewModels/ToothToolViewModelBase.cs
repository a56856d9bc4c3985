/*
 * Base for tooth tools that holds a loaded Teeth object in a property and exposes pivot,
 * constraint and snap settings. Pivot and Constraints are wired two-way to the main 3D app's
 * settings. SnapToObject is derived through the current Teeth value. LoadTeethOfAsync builds,
 * configures and initializes a Teeth before publishing it, while DisposeTeethAsync clears the
 * property before disposing.
 */
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using System.Threading.Tasks;
using static Dental.VisLibPP.Application3D.D3DApp;

namespace Dental.CAD.ViewModels;

public abstract class ToothToolViewModelBase : StaticallyActivatedToolViewModelBase<int>
{
        public readonly UIPropertyS<EConstraints> Constraints;
        public readonly UIPropertyS<EPivot> Pivot;
        public readonly UIPropertyS<bool> SnapToObject;
        protected virtual async Task DisposeTeethAsync()
        {
            Teeth? teeth = Teeth.Value;
            // The property is cleared first, and disposal then runs on the local reference, which
            // is skipped when no teeth were loaded.
            Teeth.Set(null);
            await (teeth?.DisposeAsync()).AwaitIfNonNull();
        }
        public delegate void OnTeethInit(Teeth t);
        protected async Task LoadTeethOfAsync(EditableTeethmaster teethmaster, OnTeethInit? init = null)
        {
            Teeth t = new(null, App.Current.D3DMain, teethmaster) {SuppressMessages = teethmaster.SuppressMessages};
            await t.SetShowLJAsync(ShowLJ);
            await t.SetShowUJAsync(ShowUJ);
            // The callback runs after both visibility flags are applied but before
            // InitializeAsync.
            init?.Invoke(t);
            await t.InitializeAsync();
            // Published only after initialization has completed.
            Teeth.Set(t);
        }
        public readonly Property<Teeth> Teeth = new();
        protected ToothToolViewModelBase(CtorArgs args) : base(args)
        {
            D3DApp d3DApp = App.Current.D3DMain;
            Pivot = new UIPropertyS<EPivot>(UID(nameof(Pivot)));
            _ = new PropertyTwoWaySetter<EPivot>(d3DApp.Pivot, Pivot);
            Constraints = new UIPropertyS<EConstraints>(UID(nameof(Constraints)));
            _ = new PropertyTwoWaySetter<EConstraints>(d3DApp.Constraints, Constraints);
            // Reads true only when a Teeth is set and its SnapToObject is true, and false when
            // Teeth is null.
            SnapToObject = new UIPropertyS<bool>(UID(nameof(SnapToObject)), UITwoWayTypeSafeChain.Get<bool>(c => Teeth.ChainValue(c)?.SnapToObject.ChainValue(c) is true));
        }
}
