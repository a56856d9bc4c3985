using System.Collections.Generic;
using System.Linq;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.CAD.History;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.History;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using static Dental.VisLib.Core.Tools;

namespace Dental.CAD.History
{
	public class StepHistoryItem : HistoryItem
	{
		public readonly UIPropertyC<string> Title;

		//*****************************************************************
		public StepHistoryItem(Step step) : base(step?.DisplayInformation.Value, step)
		{
			// The step's translated display name is the title shown in the history list.
			Title = new(UID(nameof(Title)), UIAutoCompute.Get(Step.ViewDisplayName, n => n), false);
		}

		//*****************************************************************
		// Two entries are the same when they stand for equal steps, so the history holds one entry
		// per step.
		public override bool Equals(object? obj) => obj is StepHistoryItem other && Step.Equals(other.Step);

		public override int GetHashCode() => Step.DisplayInformation.Value?.GetHashCode() ?? 0;


		//*****************************************************************
		internal List<ToolHistoryItem> ToolItems
		{
			get
			{
				// Copies the tool items under the SubItems lock, so callers get a separate list
				// that later adds and removes do not change.
				lock (SubItems)
				{
					return SubItems.OfType<ToolHistoryItem>().ToList();
				}
			}
		}

		//*****************************************************************
		internal void AddItem(ToolHistoryItem t)
		{
			SubItems.UIAdd(t);
		}

		//*****************************************************************
		internal void RemoveItem(ToolHistoryItem t)
		{
			SubItems.UIRemove(t);
		}
	}
}
