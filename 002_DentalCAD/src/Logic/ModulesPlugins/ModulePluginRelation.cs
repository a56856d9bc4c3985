/*
 * Static lookup that maps the PRS and Model app modes to CAD; other modes have no entry.
 */
using System.Collections.Generic;
using Dental.Utils.Core;

namespace Dental.CAD.Logic.ModulesPlugins;

public static class ModulePluginRelation
{
    public static readonly Dictionary<EAppMode, EAppMode> Relation = new()
    {
        {EAppMode.PRS, EAppMode.CAD},
        {EAppMode.Model, EAppMode.CAD},
    };
}
