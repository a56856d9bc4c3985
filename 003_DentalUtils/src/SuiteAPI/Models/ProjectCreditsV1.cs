/*
 * Two data shapes, CadExport and ProjectCreditsV1, with identical properties; each starts
 * ProjectID at Guid.Empty.
 */
using System;

namespace Dental.Utils.SuiteAPI.Models;

public class CadExport
{
    public string                    ProjectName { get; set; }
    public string                    Module      { get; set; }
    /// <summary>
    /// CadVersion and InputHash are optional and may be sent as null, while ProjectName and Module
    /// are declared non-nullable.
    /// </summary>
    public string?                   CadVersion  { get; set; }
    public string?                   InputHash   { get; set; }
    public Guid                      ProjectID   { get; set; } = Guid.Empty;
    public EProjectType              ProjectType  { get; set; }
}


public class ProjectCreditsV1
{
    public string                    ProjectName { get; set; }
    public string                    Module      { get; set; }
    public string?                   CadVersion  { get; set; }
    public string?                   InputHash   { get; set; }
    public Guid                      ProjectID   { get; set; } = Guid.Empty;
    /// <summary>
    /// A non-nullable enum, so it keeps the enum's default value when not set.
    /// </summary>
    public EProjectType              ProjectType  { get; set; }
}
