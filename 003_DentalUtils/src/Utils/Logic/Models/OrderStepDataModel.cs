/*
 * View-model for one order-flow step. Each field is wrapped in a UI property registered under a
 * UID key. The parameterless constructor creates every wrapper. The OrderStep constructor then
 * copies the API values into them. Icon is computed from Name and needs no assignment. Ordering
 * and ToString use SequenceNumber and Name.
 */
using System;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.SuiteAPI.Models;
using Dental.Utils.Portal;


namespace Utils.Logic.Models
{
    public class OrderStepDataModel : ViewModelBase, IDifferential, IComparable
    {
        /// <summary>
        /// Assigned only by the OrderStep constructor; the parameterless constructor leaves it
        /// Guid.Empty.
        /// </summary>
        public Guid ID { get; }
        public UIPropertyC<string> Name { get; }
        public UIPropertyC<string> DisplayName { get; }
        public UIPropertyC<string> Description { get; }
        public UIPropertyC<string> InteractionDisplayName { get; }
        public UIPropertyS<int> SequenceNumber { get; }
        public UIPropertyN<Guid> GroupID { get; }
        public UIPropertyS<EProjectOrderType> OrderType { get; }
        public UIPropertyS<EProjectOrderStepInteraction> Interaction { get; }
        public UIPropertyS<bool> IsEnabled { get; }
        public UIPropertyS<bool> IsActive { get; }
        public UIPropertyS<bool> IsLongLine { get; }
        public UIPropertyC<string> Icon { get; }
        public UIPropertyN<bool> IsFirst { get; }

        public OrderStepDataModel()
        {
            Name = new UIPropertyC<string>(UID("Name"));
            DisplayName = new UIPropertyC<string>(UID("DisplayName"));
            Description = new UIPropertyC<string>(UID("Description"));
            InteractionDisplayName = new UIPropertyC<string>(UID("InteractionDisplayName"));
            GroupID = new UIPropertyN<Guid>(UID("GroupID"));
            OrderType = new UIPropertyS<EProjectOrderType>(UID("OrderType"));
            Interaction = new UIPropertyS<EProjectOrderStepInteraction>(UID("Interaction"));
            IsEnabled = new UIPropertyS<bool>(UID("IsEnabled"));
            IsActive = new UIPropertyS<bool>(UID("IsActive"));
            IsLongLine = new UIPropertyS<bool>(UID("IsLongLine"));
            SequenceNumber = new UIPropertyS<int>(UID("SequenceNumber"));
            // Recomputed from Name. Example: for Name "Shipped" it uses resource
            // "Ico_OrderStatus_Shipped" if one exists, otherwise the ToConfirm icon.
            Icon = new UIPropertyC<string>(UID("Icon"),
                UIAutoCompute.Get(Name, a => Resources.HasResource("Ico_OrderStatus_" + a) ? Resources.GetResource("Ico_OrderStatus_" + a)
                    : Resources.GetResource("Ico_OrderStatus_ToConfirm")));
            IsFirst = new UIPropertyN<bool>(UID("IsFirst"));
        }

        /// <summary>
        /// InteractionDisplayName, IsLongLine and IsFirst are not copied here and keep their
        /// initial values. Icon follows from the Name set below.
        /// </summary>
        public OrderStepDataModel(OrderStep orderStep)
            : this()
        {
            ID = orderStep.ID;

            Name.Set(orderStep.Name);
            DisplayName.Set(orderStep.DisplayName);
            Description.Set(orderStep.Description);
            SequenceNumber.Set(orderStep.SequenceNumber);
            GroupID.Set(orderStep.GroupID);
            OrderType.Set(orderStep.OrderType);
            Interaction.Set(orderStep.Interaction);
            IsEnabled.Set(orderStep.IsEnabled);
            IsActive.Set(orderStep.IsActive);
        }

        public bool IsDeleted()
        {
            // Always false, so these models never count as deleted.
            return false;
        }

        public override string ToString()
        {
            // Returns the step's internal Name, not DisplayName.
            return Name.Value;
        }

        /// <summary>
        /// Sorts ascending by SequenceNumber, so a step numbered 2 comes before one numbered 5. The
        /// argument must be an OrderStepDataModel.
        /// </summary>
        public int CompareTo(object obj)
        {
            OrderStepDataModel statusObj = (OrderStepDataModel)obj;
            return SequenceNumber.Value.CompareTo(statusObj.SequenceNumber.Value);
        }
    }
}
