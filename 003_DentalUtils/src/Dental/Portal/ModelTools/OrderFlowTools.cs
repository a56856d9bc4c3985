using System;
using System.Linq;
using Dental.Utils.DataServices;
using Dental.Utils.Portal;

namespace Dental.Portal.ModelTools
{
    public static class OrderFlowTools
    {
        /// <summary>
        /// Apply a comparison function to the sequence numbers of two named states. This can be used to make checks
        /// like "is the left operand greater than the right operand" based on the order flow definitions.
        /// </summary>
        /// <param name="orderType">The project order type.</param>
        /// <param name="groupID">The ID of the group in the order, null when not available.</param>
        /// <param name="leftOperand">The first operand. Order: left to right.</param>
        /// <param name="rightOperand">The second operand. Order: left to right.</param>
        /// <param name="comparer">A function that expresses the  requested comparison operation.</param>
        /// <returns>True if the requested operation succeeded, else false.</returns>
        public static bool CompareStates(EProjectOrderType orderType, Guid? groupID, string leftOperand, string rightOperand, Func<int, int, bool> comparer)
        {
            // The flow can differ per group, so the same pair of names may compare differently for
            // another groupID.
            var orderFlow = OrderFlowDataService.Instance.GetOrderFlow(orderType, groupID);
            // Only the first step with a matching name is used, so duplicate names within a flow
            // resolve to the earliest entry.
            var first = orderFlow.FirstOrDefault(f => f.Name.Value == leftOperand);
            var second = orderFlow.FirstOrDefault(f => f.Name.Value == rightOperand);

            // An unknown name yields false, which callers cannot tell apart from a comparison that
            // returned false.
            if (first == null || second == null)
            {
                return false;
            }

            return comparer(first.SequenceNumber.Value, second.SequenceNumber.Value);
        }

        /// <summary>
        /// Apply a comparison function to the sequence numbers of two states, the left one is specified by ID. This can be used to make checks
        /// like "is the left operand greater than the right operand" based on the order flow definitions.
        /// </summary>
        /// <param name="orderType">The project order type.</param>
        /// <param name="groupID">The ID of the group in the order, null when not available.</param>
        /// <param name="leftOperand">The first operand. Order: left to right.</param>
        /// <param name="rightOperand">The second operand. Order: left to right.</param>
        /// <param name="comparer">A function that expresses the  requested comparison operation.</param>
        /// <returns>True if the requested operation succeeded, else false.</returns>
        public static bool CompareStatesByLeftID(EProjectOrderType orderType, Guid? groupID, Guid leftOperand, string rightOperand, Func<int, int, bool> comparer)
        {
            var orderFlow = OrderFlowDataService.Instance.GetOrderFlow(orderType, groupID);
            // The ID is resolved to a name, and the name is then looked up again, so a duplicated
            // name resolves to the first step with that name rather than to the step with this ID.
            var leftOperandName = orderFlow.FirstOrDefault(f => f.ID == leftOperand)?.Name.Value;

            // An ID absent from this flow yields false, the same as a failed comparison.
            if (leftOperandName is null)
            {
                return false;
            }

            var first = orderFlow.FirstOrDefault(f => f.Name.Value == leftOperandName);
            var second = orderFlow.FirstOrDefault(f => f.Name.Value == rightOperand);

            if (first == null || second == null)
            {
                return false;
            }

            return comparer(first.SequenceNumber.Value, second.SequenceNumber.Value);
        }
    }
}
