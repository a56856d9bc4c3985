using Dental.CAD.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.XMLUtils;
using static Dental.Utils.Resources;
using static Dental.Utils.Extensions;
using Dental.Utils.Core.Async;

namespace Dental.CAD.Models
{
    public class Breadcrumb : ViewModelBase
    {
        /// <summary>
        /// The attribute Display of the crumb in the XML.
        /// </summary>
        /// <remarks>This is the Page filename in fact</remarks>
        public readonly UIPropertyC<string> DisplayInformation;

        /// <summary>
        /// The flag to decide to keep that crumb or not.
        /// </summary>
        public readonly Property<XElement> Conditions;

        /// <summary>
        /// The icon associated to the step
        /// </summary>
        public readonly UIPropertyC<string> IconPath;

        /// <summary>
        /// The name of the view as displayed in a tooltip on the breadcrumb bar.
        /// </summary>
        public readonly UIPropertyC<string> ViewDisplayName;

        /// <summary>
        /// Has the step been executed so far?
        /// </summary>
        /// <remarks>
        /// Since breadcrumbs may live in multiple steps, this is a sum of these data (e.g. HasBeenExecuted = list.Any(x=>x.HasBeenExecuted)
        /// This is a set only property (the get property wil never return correct information or may not even exist)
        /// </remarks>
        public readonly UIPropertyS<bool> HasBeenExecuted;

        /// <summary>
        /// Is the step the current step?
        /// </summary>
        public readonly UIPropertyS<bool> IsCurrentStep;

        /// <summary>
        /// Is that breadcrumb hidden (e.g. it is not shown in the views)?
        /// </summary>
        public readonly Property<bool> IsHidden;

        /// <summary>
        /// Was that breadcrumb hidden (e.g. it is not shown in the views).
        /// </summary>
        public readonly Property<bool> WasHidden;

        /// <summary>
        /// Can we go back to that breadcrumb?
        /// </summary>
        public readonly Property<bool> CanReturn;

        /// <summary>
        /// The list holding all steps UI
        /// </summary>
        private readonly ObservableCollection<Step> _isStepHidden;


        /// <summary>
        /// constructor
        /// </summary>
        public Breadcrumb() : base()
        {
            // Steps registered through RegisterStep land here; the watcher below recomputes
            // IsHidden, WasHidden and CanReturn from all of them whenever any step's flag changes.
            _isStepHidden = new ObservableCollection<Step>();
            DisplayInformation = new UIPropertyC<string>(UID(nameof(DisplayInformation))) { Key = true };
            Conditions = new Property<XElement>();
            HasBeenExecuted = new UIPropertyS<bool>(UID(nameof(HasBeenExecuted)));
            IsCurrentStep = new UIPropertyS<bool>(UID(nameof(IsCurrentStep)));
            IsHidden = new Property<bool>();
            WasHidden = new Property<bool>();
            CanReturn = new Property<bool>();


            // The watcher instance is discarded on purpose; it is kept alive by its subscriptions
            // to the collection and the steps.
            _ = new CollectionPropertyWatcher<Step>(_isStepHidden,
                new CollectionPropertyWatcherBase<Step>.IBinder[]
                {
                new CollectionPropertyWatcherBase<Step>.Binder<bool>(s => s.IsHidden, UpdateIsHidden),
                new CollectionPropertyWatcherBase<Step>.Binder<bool>(s => s.WasHidden, UpdateWasHidden),
                new CollectionPropertyWatcherBase<Step>.Binder<bool>(s => { return s.CanReturn; }, UpdateCanReturn),
                });

            //Default values.
            DisplayInformation.Set("StepToHome");
            // IconPath and ViewDisplayName are derived from DisplayInformation, so they must be
            // built after it exists and follow every later Set on it.
            IconPath = new UIPropertyC<string>(UID(nameof(IconPath)), UIAutoCompute.Get(DisplayInformation, di => AsyncTasks.GetImagePath("Image_" + di)));
            ViewDisplayName = new UIPropertyC<string>(UID(nameof(ViewDisplayName)), UIAutoCompute.Get(DisplayInformation,
                di =>
                {
                    // When no resource "Breadcrumb_<name>" exists or it is blank, the raw
                    // DisplayInformation is shown instead, e.g. "StepToHome".
                    string r = GetString("Breadcrumb_" + di);
                    return string.IsNullOrWhiteSpace(r) ? di : r;
                }));
            Translate(ViewDisplayName);
        }

        /// <summary>
        /// Copy ctor
        /// </summary>
        /// <param name="crump">The xmlbreadcrumb to make a copy of.</param>
        public Breadcrumb(XMLBreadcrumb crump) : this()
        {
            // Runs after the parameterless constructor, so it overwrites the default "StepToHome"
            // value and the derived icon and name follow.
            DisplayInformation.Set(crump.DisplayInformation);
            Conditions.Set(crump.Conditions);
        }

        /// <summary>
        /// Two crumbs match when their DisplayInformation strings are equal; two nulls, or two null
        /// crumbs, also count as the same.
        /// </summary>
        public static bool IsSame(Breadcrumb a, Breadcrumb b)
        {
            return string.Equals(a?.DisplayInformation.Value, b?.DisplayInformation.Value);
        }

        public void RegisterStep(Step s)
        {
            _isStepHidden.UIAdd(s);
        }

        #region bindings
        /// <summary>
        /// A crumb with no registered steps is never hidden; otherwise it is hidden only when every
        /// one of its steps is hidden. The two bindings below follow the same rule.
        /// </summary>
        private void UpdateIsHidden(IList<bool> h) => IsHidden.Set(h.Any() && h.All(t => t));

        private void UpdateWasHidden(IList<bool> h) => WasHidden.Set(h.Any() && h.All(t => t));

        private void UpdateCanReturn(IList<bool> h) => CanReturn.Set(h.Any() && h.All(t => t));
        #endregion
    }
}
