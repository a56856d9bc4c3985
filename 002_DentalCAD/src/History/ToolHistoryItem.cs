/*
 * Represents one tool entry under a step entry in the history. Creating it adds it to the parent's
 * sub-items and takes the parent's icon. Its title is resolved from resources with
 * culture-formatted arguments, and ActionImplAsync restores the state at its file index when the
 * history feature is on.
 */
using System;
using System.Threading.Tasks;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.CAD.History;
using System.Linq;
using Dental.Utils.Core;
using System.Diagnostics.CodeAnalysis;
using static Dental.VisLib.Core.Tools;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using Dental.VisLib.XMLUtils;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;

namespace Dental.CAD.History
{
	public class ToolHistoryItem : HistoryItem
	{
		private const string Start = "Start";

		public readonly int HistoryFileIndex;
		public readonly StepHistoryItem Parent;
		public readonly string? Id;
		public readonly UIPropertyC<string> Title;

		//*****************************************************************
		public ToolHistoryItem(string title, string? id, int fileIndex, StepHistoryItem parent) : base(title, parent.Step)
		{
			Id = id;
			Parent = parent;
			HistoryFileIndex = fileIndex;
			// Adding itself in the constructor means every item created is already listed under
			// its step.
			parent.AddItem(this);
			_icon = parent.Icon;
			// A blank title shows as ???; any other title goes through
			// GetHistoryDescriptionFromResources.
			Title = new(UID(nameof(Title)), UIAutoCompute.Get(() => string.IsNullOrWhiteSpace(title) ? "???" : GetHistoryDescriptionFromResources(title)));
			Translate(Title);
		}

		//*****************************************************************
		public bool IsStart => Id?.Contains(Start) ?? false;

		//*****************************************************************
		public Task ActionImplAsync() => Manager.FeatureManager.HistoryFeature.Value
			? StepSequence.Instance.RestoreAsync(HistoryFileIndex, IsStart, Parent.Step)
			: Task.CompletedTask;

		//*****************************************************************
		public static string CreateTimeStamp()
		{
			// Local time in a fixed 18-character form: the date, a hyphen, then hours, minutes,
			// seconds and milliseconds.
			return DateTime.Now.ToString("yyyyMMdd-HHmmssfff");
		}


		//*****************************************************************
		/// <summary>
		/// Checks if the current history item is the same as another history item.
		/// </summary>
		public bool IsSame(ToolHistoryItem item)
		{
			// A null item never matches; titles, step names, breadcrumbs and ids must all match by
			// ordinal comparison.
			return item != null
				&& string.Equals(Title.Value, item.Title.Value, StringComparison.Ordinal)
				&& string.Equals(Parent?.Step?.DisplayInformation.Value, item.Parent?.Step?.DisplayInformation.Value, StringComparison.Ordinal)
				&& Breadcrumb.IsSame(Parent?.Step?.Breadcrumb, item.Parent?.Step?.Breadcrumb)
				&& string.Equals(Id, item.Id, StringComparison.Ordinal);
		}


		public bool IsSnapShot { get; set; }

		//*****************************************************************
		public static string GetHistoryDescriptionFromResources(string historyResource)
		{
			string fmtStr = string.Empty;

			// Without a colon the whole string is a resource key, and a key with no resource text
			// is shown as it is.
			if (!historyResource.Contains(":"))
			{
				fmtStr = Resources.GetString(historyResource);
				if (string.IsNullOrWhiteSpace(fmtStr))
					fmtStr = historyResource;
			}
			else
			{
				string[] items = historyResource.Split(':');

				if (items == null || items.Length != 2)
					return historyResource;

				string strRes = Resources.GetString(items[0]);
				// For example, Key:2.5;x formats the Key resource with two arguments; more than
				// one colon returns the raw string above.
				string[] args = items[1].Split(';');

				if (args == null || args.Length == 0)
					return strRes;

				List<string> arguments = new List<string>();

				foreach (string s in args)
					arguments.Add(s.AsFloat()?.ToString(CultureInfo.CurrentCulture) ?? s);

				try
				{
					fmtStr = string.Format(strRes, arguments.ToArray());
				}
				catch // incorrect format?
				{
					// If the resource text's placeholders do not fit the arguments, string.Format
					// throws and an empty text is returned.
					return string.Empty;
				}
			}

			return fmtStr;
		}
	}
}
