/*
 * Request body for Order.FlowStatesV1; both values are optional and nullable.
 */
using System;

namespace Dental.Utils.SuiteAPI.RequestModels.Order;

public class FlowStatesV1
{
    public string? LanguageID { get; set; }
    public DateTime? UpdateTimeStampUTC { get; set; }
}
