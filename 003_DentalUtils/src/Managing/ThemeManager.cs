/*
 * Holds one process-wide accent color and applies it, along with title bar colors, from app
 * resources. LoadCustomizationAsync either takes the system accent color or starts a file watcher.
 * The watcher's cleanup callback empties a lock-guarded list of accent customizations, and its
 * create callback refills the list, picks the entry for the current app mode or else the wildcard
 * entry, and stores that color. The update methods push the stored color or the TitleBar resources
 * to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.XMLUtils;


namespace Dental.Utils.Managing {

	[Singleton]
	public class ThemeManager {

		/// <summary>
		/// The explicit static constructor in Nested delays creating the instance until Instance is
		/// first read.
		/// </summary>
		public static ThemeManager Instance {
			get {
				return Nested.SingletonInstance;
			}
		}

		private class Nested {
			internal static readonly ThemeManager SingletonInstance = new ThemeManager();

			static Nested() { }
		}

		/// <summary>
		/// Guards _customizations between the watcher's cleanup and create callbacks.
		/// </summary>
		private readonly System.Threading.ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim();
		private readonly List<XMLAccentColorCustomization> _customizations = new List<XMLAccentColorCustomization>();
		/// <summary>
		/// Null means there is no color to apply, and the update methods then change nothing.
		/// </summary>
		private Color? _mainColor;

		private FileChangeWatcher _watcher;

		public const string AccentColorSuffix = "AppAccentColor";


		/// <summary>
		/// Prefixes the name, so "ButtonHoverForegroundColor" looks up
		/// "TitleBarButtonHoverForegroundColor".
		/// </summary>
		internal static Color? GetTitleBarColor(string resource) {
			return Resources.GetResourceOrNull<Color>("TitleBar" + resource);
		}


		public async Task LoadCustomizationAsync(LTSFile f) {

			// Without a file, takes the system accent color from application resources and applies
			// it.
			if (f == null) {
				ResourceDictionary resources = Application.Current.Resources;
				_mainColor = ((Color)resources["SystemAccentColor"]);
				UpdateAccentColor();

				return;
			}

			// Once a watcher exists, later calls with a file return without reloading or switching
			// files.
			if (_watcher != null) return;


			_watcher = new FileChangeWatcher();

			// Each app-mode change reloads the file, so the accent entry for the new mode is
			// chosen again.
			Resources.ChangeAppModePropertyEvent.Add(() => {
				return _watcher.ReloadAsync();
			});


			await _watcher.StartAsync(folder: await DataStorage.TryGetParentAsync(f), fileName: f.Name,
				cleanupTask: () => {
					// Emptying both stores before each create keeps a reload from appending
					// duplicate entries.
					AllXMLEntities<XMLAccentColorCustomization>.Instance.Clear();

					try {
						_lock.EnterWriteLock();

						_customizations.Clear();
					}
					finally {
						_lock.ExitWriteLock();
					}

					return Task.CompletedTask;
				},

				createTask: async (bool reloaded) => {
					XMLThemeCustomization themeCustomization = await DataStorage.DeserializeXMLData<XMLThemeCustomization>(f);
					// A file that yields no list returns early, leaving the list empty and
					// _mainColor unchanged.
					if (themeCustomization?.ListOfAccentColorCustomizations == null)
						return;


					try {
						_lock.EnterWriteLock();

						foreach (XMLAccentColorCustomization c in themeCustomization.ListOfAccentColorCustomizations)
							_customizations.Add(c);
					}
					finally {
						_lock.ExitWriteLock();
					}


					XMLAccentColorCustomization? customization;
					try {
						_lock.EnterReadLock();

						var currentAppMode = Resources.AppModeProperty.Value;
						 // A mode value M looks for "M:AppAccentColor", ignoring case; otherwise
						 // "*:AppAccentColor" is used.
						 customization = _customizations.FirstOrDefault(c => c.Name.Equals(currentAppMode + ":" + AccentColorSuffix, StringComparison.OrdinalIgnoreCase));
						if (customization == null) {
							customization = _customizations.FirstOrDefault(c => c.Name.Equals("*:" + AccentColorSuffix, StringComparison.OrdinalIgnoreCase));
						}
					}
					finally {
						_lock.ExitReadLock();
					}


					if (customization != null) {
						_mainColor = customization.Color;
					}
					else {
						// With no matching entry the color is cleared, but UpdateAccentColor skips
						// null, so the accent already applied stays.
						_mainColor = null;
					}

					UpdateAccentColor();
				});
		
		}


		/// <summary>
		/// Queues the change on the UI thread and returns at once; the local copy keeps a later
		/// write to _mainColor from changing the queued call.
		/// </summary>
		public void UpdateAccentColor() {
			Color? mainColor = _mainColor;
			if (mainColor != null) {
				AsyncTasks.RunInUINoWait(() => {
					Extensions.SetAppAccentColor(mainColor.Value);
				});
			}
		}

		/// <summary>
		/// Like UpdateAccentColor, but it completes only after the UI-thread call has been awaited.
		/// </summary>
		public async Task UpdateAccentColorAsync() {
			Color? mainColor = _mainColor;
			if (mainColor != null) {
				await AsyncTasks.RunInUIAsync(() => {
					Extensions.SetAppAccentColor(mainColor.Value);
				});
			}
		}


		public async Task UpdateTitleBarColorsAsync() {
			// Returns without any change when title bar customization is unsupported or no window
			// title bar can be reached.
			if (!AppWindowTitleBar.IsCustomizationSupported()) return;

			var app = Application.Current as IWindowedApplication;
			if (app == null) return;

			var titleBar = app?.AppWindow?.TitleBar;
			if (titleBar == null) return;

			// Each property gets the resource color, or null when the lookup returns none.
			static void DoIt(AppWindowTitleBar titleBar) {
				titleBar.ButtonForegroundColor			= GetTitleBarColor("ButtonForegroundColor");
				titleBar.ButtonHoverForegroundColor		= GetTitleBarColor("ButtonHoverForegroundColor");
				titleBar.ButtonPressedForegroundColor	= GetTitleBarColor("ButtonPressedForegroundColor");
				titleBar.ButtonBackgroundColor			= GetTitleBarColor("ButtonBackgroundColor");
				titleBar.ButtonHoverBackgroundColor		= GetTitleBarColor("ButtonHoverBackgroundColor");
				titleBar.ButtonPressedBackgroundColor	= GetTitleBarColor("ButtonPressedBackgroundColor");
				titleBar.ButtonInactiveForegroundColor	= GetTitleBarColor("ButtonInactiveForegroundColor");
				titleBar.ButtonInactiveBackgroundColor	= GetTitleBarColor("ButtonInactiveBackgroundColor");
			}


			await AsyncTasks.RunInUIAsync(() => {
				DoIt(titleBar);
			});

		}


	}

}
