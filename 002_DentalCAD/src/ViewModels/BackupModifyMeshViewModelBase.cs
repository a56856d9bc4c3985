/*
 * Base for tools that change the mesh in input slot 0 and keep one backup index, so that a run can
 * go back to a saved state and a tool state can be saved and restored. ModifyMesh removes the
 * grant attribute, then pushes a backup or restores the stored one, runs ProcessingCore and adds
 * the attribute back, all inside one DispatchedParallelTask. InitializeAsync clears the index.
 * UninitializeAsync destroys backups after it. OnInputsChange makes the attribute's existence a
 * condition of the tool.
 */
using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Dental.VisLib.Core.StateMachine;

namespace Dental.CAD.ViewModels
{
    public abstract class BackupModifyMeshViewModelBase : ToolViewModelBase
    {
        public const string TagBackupIndex = "backupindex";
        /// <summary>
        /// Null until the first ModifyMesh run pushes a backup; it is saved under "backupindex" and
        /// read back from it.
        /// </summary>
        private uint? _undoIndex;

        protected bool IsUpper => GetInputSlotItem(0).IsUpper();

        protected bool IsLower => GetInputSlotItem(0).IsLower();

        protected BackupModifyMeshViewModelBase(CtorArgs args)
          : base(args)
        {
        }

        protected uint? UndoIndex
        {
            get => this._undoIndex;
            set => this._undoIndex = value;
        }

        /// <summary>
        /// The derived mesh change; a true result ends the task before the grant attribute is added
        /// again.
        /// </summary>
        protected abstract bool ProcessingCore(DispatchedParallelTask t, eDentalObject dst);

        /// <summary>
        /// By default it returns an empty string; derived classes override it to name the attribute
        /// that ModifyMesh removes and adds and that OnInputsChange waits on.
        /// </summary>
        protected virtual string GrantAttribute() => string.Empty;

        public DispatchedParallelTask ModifyMesh(IEnumerable<eDentalObject> inputsR = null)
        {
            eDentalObject o = this.GetInputSlotItem(0);
            string attr = this.GrantAttribute();
            // The attribute is taken off before the task runs, so the condition set in
            // OnInputsChange stays unmet until processing ends.
            StateMachine.Instance.GetHandleExOf(o)?.RemoveAttribute(attr);
            return new DispatchedParallelTask((DispatchedParallelTask.Execute)(t =>
            {
                // With a stored index the mesh is first restored to that backup, so a re-run
                // starts from the state saved on the first run.
                if (this._undoIndex.HasValue)
                {
                    // If the restore fails, the task recovers and pushes a new backup, whose index
                    // replaces the old one.
                    if (t.FailTaskIf(Core3D_WinRT.API.restoreBackup((ulong)o, this._undoIndex.Value), "restoreBackup", o))
                    {
                        t.Recover();
                        uint index;
                        if (t.FailTaskIf(Core3D_WinRT.API.pushBackup((ulong)o, out index), "pushBackup", o))
                            return;
                        this._undoIndex = new uint?(index);
                    }
                }
                else
                {
                    uint index;
                    if (t.FailTaskIf(Core3D_WinRT.API.pushBackup((ulong)o, out index), "pushBackup", o))
                        return;
                    this._undoIndex = new uint?(index);
                }
                if (this.ProcessingCore(t, o))
                    return;
                StateMachine.Instance.GetHandleExOf(o)?.AddAttribute(attr);
            }), inputsR, new eDentalObject[1]
            {
        o
            });
        }

        protected override Task InitializeAsync()
        {
            // Clearing the index makes the next ModifyMesh push a new backup and not restore an
            // old one.
            this._undoIndex = new uint?();
            return base.InitializeAsync();
        }

        public override async Task UninitializeAsync(bool cleanupVisualization)
        {
            eDentalObject o = this.GetInputSlotItem(0);
            if (this._undoIndex.HasValue)
            {
                // Backups made after the stored index are destroyed, and this is awaited before
                // the base cleans up.
                DispatchedParallelTask task = new DispatchedParallelTask(t => t.FailTaskIf(Core3D_WinRT.API.destroyBackupsAfter((ulong)o, this._undoIndex.Value), "destroyBackupsAfter", o), null, new eDentalObject[1]
                {
          o
                });
                await task.WaitUntilFinished();
            }
            await base.UninitializeAsync(cleanupVisualization);
        }

        protected override void CollectOptionalParameters(
          Dictionary<string, object> parameters)
        {
            base.CollectOptionalParameters(parameters);
            // The key matches TagBackupIndex, so RestoreToolStateAsync can read the index back.
            parameters.AddOrReplaceNoCase("backupindex", this.UndoIndex);
        }

        protected override Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            uint? result;
            e.ParseSafely<uint>("backupindex", out result, new Func<string, uint?>(Conversions.AsUInt));
            this.UndoIndex = result;
            return base.RestoreToolStateAsync(e);
        }

        protected override void OnInputsChange()
        {
            base.OnInputsChange();
            this.ClearConditions();
            eDentalObject owner = this.GetInputSlotItem(0);
            // Conditions are rebuilt for the new slot-0 object, so only its grant attribute
            // counts.
            this.AddCondition(StateMachine.Instance.GetExistenceProperty(owner, this.GrantAttribute()));
        }
    }
}
