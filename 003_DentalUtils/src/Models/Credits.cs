/*
 * A bindable credit transaction entry whose values are exposed as UI properties, each created with
 * its own UID(). CreatedText, AmountText and AmountTextColor are computed from CreatedUTC and
 * Amount through UIAutoCompute. IsDeleted always reports false.
 */
using Microsoft.UI.Xaml.Media;

using Dental.Utils.Core.Async;
using Dental.Utils.Portal;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.SuiteAPI.Models;

namespace Dental.Utils.Models;

/// <summary>
/// THIS IS A CLASS, NOT A RECORD. DO NOT CHANGE IT!!!!
/// </summary>
public class Credits: PropertyChangedBase, IDifferential
	{
	public UIPropertyS<Guid> ID { get; private set; }
	public UIPropertyC<string> ProjectName { get; private set; }
	public UIPropertyN<EProjectType> ProjectType { get; private set; }
	public UIPropertyC<string> UserName { get; private set; }
	public UIPropertyS<DateTime> CreatedUTC { get; private set; }
	public UIPropertyC<string> CreatedText { get; private set; }
	public UIPropertyS<Int32> Amount { get; private set; }
	public UIPropertyC<string> AmountText { get; private set; }
	public UIPropertyC<SolidColorBrush> AmountTextColor { get; private set; }

	public Credits()
		{
		ID = new(UID(), null);
		ProjectName = new(UID(), null);
		ProjectType = new(UID(), null);
		UserName = new(UID(), null);
		CreatedUTC = new(UID());
		// Converts the stored UTC time to local time and formats it as day.month.year with 24-hour
		// time.
		CreatedText = new(UID(), UIAutoCompute.Get(CreatedUTC, c => $"{c.ToLocalTime():dd.MM.yyyy HH:mm:ss}"));
		Amount = new(UID());
		// Three format sections give a leading sign: 5 becomes "+5", -3 becomes "-3", 0 becomes
		// "0".
		AmountText = new(UID(), UIAutoCompute.Get(Amount, a => a.ToString("+#;-#;0")));
		// Red for negative amounts, green for zero and positive ones; the XAML brush is built
		// inside AsyncTasks.RunInUI.
		AmountTextColor = new(UID(), UIAutoCompute.Get(Amount, a => AsyncTasks.RunInUI(() => a < 0 ? new SolidColorBrush(Microsoft.UI.Colors.Red) : new SolidColorBrush(Microsoft.UI.Colors.Green))));
		}

	public Boolean IsDeleted() => false;
	}
