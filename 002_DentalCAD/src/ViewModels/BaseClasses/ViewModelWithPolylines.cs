/*
 * Base for tool view models that record a history entry for each edit in the line renderer while
 * the tool is visible. Showing the tool subscribes ContentChangedAsync to the renderer's change
 * event, and hiding removes the same delegate. Each change maps its source flags and action to a
 * history item id, calls UpdateHistory, and then adds the history item.
 */
using Dental.CAD.History;
using Dental.CAD.Tools;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Core;
using System;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.BaseClasses
{
    public abstract class ViewModelWithPolylines : ToolViewModelBase
    {
        protected ViewModelWithPolylines(CtorArgs args) : base(args)
        {
        }

        public override Task OnVisibilityChanged(bool show)
        {
            if (show)
            {
                // Only a visible tool is subscribed, so edits are recorded against the tool that
                // is currently shown.
                DentalLineRenderer.ContentChangedAsync.Add(ContentChangedAsync);
            }
            else
            {
                DentalLineRenderer.ContentChangedAsync.Remove(ContentChangedAsync);
            }
            return base.OnVisibilityChanged(show);
        }
        protected Task ContentChangedAsync(DentalLineRenderer.ContentChangedArgs args)
        {
            string eventId = string.Empty;
            // Outline is checked first, so a source carrying both Outline and GingivaDeselect gets
            // a point event. Outline actions other than the three listed leave the id empty.
            if (args.Source.HasFlag(eDentalObject.Outline))
            {
                switch (args.Action)
                {
                    case VisLib.Messages.EActionTaken.Changed:
                        eventId = "HistoryItem_Move_Point";
                        break;
                    case VisLib.Messages.EActionTaken.Added:
                        eventId = "HistoryItem_Add_Point";
                        break;
                    case VisLib.Messages.EActionTaken.Deleted:
                        eventId = "HistoryItem_Delete_Point";
                        break;
                }
            }
            else if (args.Source.HasFlag(eDentalObject.GingivaDeselect))
            {
                eventId = "HistoryItem_Move_Region";
            }
            // UpdateHistory does nothing here. Overrides run before the history item is added.
            UpdateHistory();
            // A history item is added even when eventId is still empty.
            return HistoryManager.AddHistoryItemAsync(this, eventId);
        }
        protected virtual void UpdateHistory()
        {
        }
    }
}
