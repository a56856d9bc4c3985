/*
 * Describes one step of an order flow, as returned in the list from Order.FlowStatesV1. Every
 * property is explicitly marked for Json.NET serialization.
 */
using System;
using Dental.Utils.Portal;
using Newtonsoft.Json;

namespace Dental.Utils.SuiteAPI.Models;

public class OrderStep
{
    [JsonProperty] public EProjectOrderType             OrderType        { get; set; }
    [JsonProperty] public Guid                          ID               { get; set; }
    /// <summary>
    /// ToString returns Name, so it yields null whenever Name is null.
    /// </summary>
    [JsonProperty] public string?                       Name             { get; set; }
    [JsonProperty] public string?                       DisplayName      { get; set; }
    [JsonProperty] public string?                       Description      { get; set; }
    /// <summary>
    /// Ordering key within a flow; Order.FlowStatesV1 returns the steps in whatever order the
    /// server sent them.
    /// </summary>
    [JsonProperty] public int                           SequenceNumber   { get; set; }
    [JsonProperty] public bool                          IsActive         { get; set; }
    [JsonProperty] public EProjectOrderStepInteraction  Interaction      { get; set; }
    [JsonProperty] public bool                          IsEnabled        { get; set; }
    [JsonProperty] public Guid?                         GroupID          { get; set; }

    /// <summary>
    /// So, combo box displays some nice things...
    /// </summary>
    public override string ToString() => Name;
}
