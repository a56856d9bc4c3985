/*
 * Abstract base for denture border tools. It adds a DentureBorderEditingExpand to both expand
 * lists and registers a condition that holds only while the expand's line is not empty.
 */
using Dental.CAD.Logic;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.ViewModels.Expands;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;

namespace Dental.CAD.ViewModels
{
    public abstract class DentureBorderViewModel : ApplyViewModelBaseWithPolylines
    {
        #region fields

        public readonly DentureBorderEditingExpand DentureBorderEditingExpand;

        #endregion

        #region constructor

        protected DentureBorderViewModel(CtorArgs args) : base(args)
        {
            DentureBorderEditingExpand = new DentureBorderEditingExpand(this);
            Expands.Add(DentureBorderEditingExpand);
            VisibleExpands.UIAdd(DentureBorderEditingExpand);

            // Negates LineIsEmpty, so the tool's conditions fail while no border line has been
            // drawn.
            AddCondition(new Property<bool>(AutoCompute.Get(DentureBorderEditingExpand.LineIsEmpty, a => !a)));
        }

        #endregion
    }
}
