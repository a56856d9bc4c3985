/*
 * Message data for a tool's next-step check: tool ID, condition name, status, init and refresh
 * flags, and named condition results.
 */
using System.Collections.Generic;

namespace Dental.CAD.Messages
{
    public class CanGoToNextStepMessage
    {
        public Utils.Core.ETools ToolID { get; set; }

        public string ToolCondition { get; set; }

        public bool Status { get; set; }

        public bool IsInit { get; set; }

        public Dictionary<string, bool> CanGoConditions { get; set; }

        public bool Refresh { get; set; }
    }
}
