/*
 * Read-only description of something that can be activated. It reports whether it can be licensed
 * or opened, exposes UI-bound properties for a link and a date limitation, and carries short and
 * display names both for itself and for its module.
 */
using Dental.Utils.ViewModels;
using System;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.License;
using Dental.Utils.Core;
using Dental.Utils.Pages;

namespace Dental.CAD.Logic.ModulesPlugins
{
	public interface IActivation
	{
        bool CanLicense { get; }
        Dental.Utils.MVVM.ManagedProperties.UIPropertyC<Uri> URI { get; }
        Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> DateLimitation { get; }
        bool CannotBeOpened { get; }
		string ShortName { get; }
		string DisplayName { get; }
		string ModuleShortName { get; }
		string ModuleDisplayName { get; }
	}
}
