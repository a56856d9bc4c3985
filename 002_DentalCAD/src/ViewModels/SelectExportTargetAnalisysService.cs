using System.Collections.Generic;
using System.Linq;

namespace Dental.CAD.ViewModels
{
    /// <summary>
    /// The workflow an export target goes on to: a plain export, or a CAM.
    /// </summary>
    public enum EBalticExportTargetWorkflowType
    {
        Export,
        CAM
    }

    /// <summary>
    /// Answers what kind of workflow the selected export targets lead to.
    /// </summary>
    public static class SelectExportTargetAnalisysService
    {
        public static EBalticExportTargetWorkflowType GetWorkflowType(ExportTargetInVM target) =>
            target.IsCAM ? EBalticExportTargetWorkflowType.CAM : EBalticExportTargetWorkflowType.Export;

        /// <summary>
        /// True when a target of the workflow is among the targets that cannot be started from here.
        /// </summary>
        public static bool ContainsExportTargetFromWorkflowType(IEnumerable<ExportTargetInVM> targets, EBalticExportTargetWorkflowType type) =>
            targets.Any(t => GetWorkflowType(t) == type && !t.IsCAMStartable);

        /// <summary>
        /// True when starting is possible and a target of the workflow that can be started from
        /// here is among the targets.
        /// </summary>
        public static bool ContainsExportTargetFromWorkflowType(bool isStartable, IEnumerable<ExportTargetInVM> targets, EBalticExportTargetWorkflowType type) =>
            isStartable && targets.Any(t => GetWorkflowType(t) == type && t.IsCAMStartable);
    }
}
