/*
 * Two credit data shapes: GetCreditsV1 is a partial class made of public fields, while
 * ListCreditsV1 exposes properties and derives from MVVM.PropertyChangedBase.
 */
using System;

namespace Dental.Utils.SuiteAPI.Models;

public partial class GetCreditsV1
{
    public int Costs;
    public int? CurrentCredits;
    public bool EnoughtCredits;
    public DateTime? ExpirationDate;
}

public class ListCreditsV1:MVVM.PropertyChangedBase
{
    public Guid   ID          { get; set; }
    public string? ProjectName { get; set; }
    public EProjectType? ProjectType { get; set; }
    public string? UserName    { get; set; }
    public DateTime CreatedUTC   { get; set; }
    public int    Amount      { get; set; }
}
