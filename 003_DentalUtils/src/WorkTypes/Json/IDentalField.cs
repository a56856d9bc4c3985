/*
 * Shape of a dental field, identified by ID and short names and carrying a text value, which is
 * read and written as JSON through the IDentalFieldJSON converter attached to the interface.
 */
using Newtonsoft.Json;
using System;

namespace Dental.Utils.WorkTypes.Json
{
    /// <summary>
    /// Interface for all dental fields
    /// </summary>
    [JsonConverter(typeof(IDentalFieldJSON))]
    public interface IDentalField
    {
        Guid Id { get; set; }
        string ShortName { get; set; }
        string GroupShortName { get; set; }

        string TextValue { get; set; }
        string TextDomain { get; set; }
        string TextType { get; }
    }
}
