/*
 * Gives view models a one-time asynchronous initialization that first refreshes the data services
 * they depend on and then runs the subclass hook. Dependencies come from directly added data
 * services, non-background helper view models and the registered dependents, and they are
 * recomputed on every run. A run awaits a refresh of the regular set, starts the lazy set without
 * waiting, then calls InitializeAsync. An interlocked flag lets only the first initialization call
 * do the full work; later calls only set Loading and Loaded and run OnReentranceAsync. The static
 * Massive variants merge the dependencies of several view models into one refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Newtonsoft.Json;

namespace Dental.Utils.ViewModels
{
	public class AsyncInitViewModel : ViewModelBase
	{
		private readonly List<IDataService> _dependenciesDS = [];
		private readonly List<IDataService> _lazyDependenciesDS = [];
		private readonly List<IHelperVM> _dependenciesHVM = [];
		private readonly List<ICollectionMapper> _dependenciesCM = [];

		public readonly List<IDataServiceDependent> DependenciesDD = [];
		public readonly List<IDataServiceDependent> LazyDependenciesDD = [];
		public readonly List<IDataServiceDependent> LazyDependenciesDI = [];
		/// <summary>
		/// Stays 0 until the first WasNotInitialized call swaps it to 1; nothing resets it.
		/// </summary>
		private int _initialized = 0;

		/// <summary>
		/// When true, AsyncInitializeCommand starts initialization on the thread pool and completes
		/// at once.
		/// </summary>
		protected bool InitNoWait = false;
		public readonly UIPropertyS<bool> Loading;
		public readonly UIPropertyS<bool> Loaded;

		public AsyncInitViewModel()
		{
			Loaded = new(UID(nameof(Loaded)));
			Loading = new(UID(nameof(Loading)), new UIPropertyCA<bool>(null, true, null, null));
			// The tuple evaluates Task.Run first, which starts PublicInitializeAsync in the
			// background, then yields Task.CompletedTask as Item2, so the command does not wait
			// for initialization.
			AsyncInitializeCommand = new AsyncRelayCommand(RCCA(nameof(AsyncInitializeCommand), false, false, false, true), null, () => InitNoWait ? (Task.Run(PublicInitializeAsync), Task.CompletedTask).Item2 : PublicInitializeAsync());
		}

		public IRelayCommand AsyncInitializeCommand { get; }

		/// <summary>
		/// Override to load the view model's own data; it runs only on full initialization, after
		/// the regular dependencies have been refreshed.
		/// </summary>
		protected virtual async Task InitializeAsync()
		{
			await Task.CompletedTask;
		}

		/// <summary>
		/// Runs at the start of a full initialization, before any dependency refresh.
		/// </summary>
		protected virtual void Cleanup()
		{
		}

		/// <summary>
		/// Collects the services to await before initializing. Example: direct list [A] plus a
		/// dependent with Dependency A and AdditionalDependencies [B, null] gives [A, A, B], which
		/// Distinct reduces to [A, B].
		/// </summary>
		private List<IDataService> ComputeDependenciesDSs()
		{
			List<IDataService> res = new();

			//additional direct dependencies
			res.AddRange(_dependenciesDS);
			//non-background HVM dependencies
			res.AddRange(_dependenciesHVM.Where(hvm => hvm.Background == false).Select(hvm => hvm.Dependency));
			//viewmodel dependencies
			res.AddRange(DependenciesDD.Select(dd => dd.Dependency).Where(ds => ds != null)!);

			//viewmodel additional dependencies
			res.AddRange(DependenciesDD.SelectMany(dd => dd.AdditionalDependencies).Where(ds => ds != null)!);

			res = res.Distinct().ToList();

			// Each additional dependency should be declared in AllDataServices against the
			// dependent's main service; a missing declaration is only logged, and services the
			// parameterized main service is parent of are exempt.
			foreach (IDataServiceDependent dd in DependenciesDD)
			{
				IDataService ds = dd.Dependency;

				if (ds == null)
					continue;

				foreach (IDataService ds_base in dd.AdditionalDependencies)
				{
					if (ds_base == null)
						continue;

					if (ds is IParameterizedDataService param_ds && param_ds.IsParentOf(ds_base))
						continue;

					if ((AllDataServices.Instance.CheckDependency(ds_base, ds) == false))
						RunningLog.Instance.WriteLine("{0} *** Dependency from '{1}' to '{2}' is not defined, yet assumed by the code!", nameof(AsyncInitViewModel), ds.GetType(), ds_base.GetType());
				}
			}

			return res;
		}

		/// <summary>
		/// Same gathering as ComputeDependenciesDSs for the lazy lists, without helper view models
		/// and without the declaration check.
		/// </summary>
		private List<IDataService> ComputeLazyDependenciesDSs()
		{
			List<IDataService> res = [];

			//lazy dependency data services
			res.AddRange(_lazyDependenciesDS);
			//viewmodel dependencies
			res.AddRange(LazyDependenciesDD.Select(dd => dd.Dependency).Where(ds => ds != null)!);

			//viewmodel additional dependencies
			res.AddRange(LazyDependenciesDD.SelectMany(dd => dd.AdditionalDependencies).Where(ds => ds != null)!);

			res = res.Distinct().ToList();
			return res;
		}

		/// <summary>
		/// With fullInitialization false only the dependency refresh runs; Cleanup and
		/// InitializeAsync are skipped.
		/// </summary>
		private async Task CoreInitializeAsync(bool fullInitialization)
		{
			Loaded.Set(false);
			Loading.Set(true);
			try
			{
				if (fullInitialization)
					Cleanup();

				List<IDataService> dependenciesDSs = ComputeDependenciesDSs();
				// Awaited so that InitializeAsync runs only after the regular dependencies are
				// refreshed.
				await AllDataServices.Instance.RefreshSetAsync(dependenciesDSs, false);

				List<IDataService> lazyDependenciesDSs = ComputeLazyDependenciesDSs();
				//only start the execution
				AllDataServices.Instance.RefreshSetNoWait(lazyDependenciesDSs);

				if (fullInitialization)
					await InitializeAsync();
			}
			finally
			{
				// Runs even when a refresh or InitializeAsync throws, so the view does not stay in
				// Loading; the exception still propagates.
				Loading.Set(false);
				Loaded.Set(true);
			}
		}

		/// <summary>
		/// Unlike PublicInitializeAsync, a repeated call leaves Loading and Loaded alone, and
		/// noSideEffect true also skips OnReentranceAsync.
		/// </summary>
		[Obsolete("Should not really be called manually")]
		public async Task CodeInitializeAsync(bool noSideEffect = false)
		{
			if (WasNotInitialized())
			{
				// The busy region is shown only when a resource string named after the type's full
				// name plus "_AsyncInit" exists; a null in using is simply not disposed.
				string resouce = GetType() + "_AsyncInit";
				using (Resources.HasString(resouce) ? new BusyMessage.RegionByResource(resouce, false) : null)
					await CoreInitializeAsync(true);
			}

			if (noSideEffect == false)
				await OnReentranceAsync();

		}

		public void CodeInitializeNoWait()
		{
			// Starts CodeInitializeAsync on the thread pool and returns without waiting for it.
			Task.Run(() => CodeInitializeAsync());
		}
		/// <summary>
		/// Recomputes and refreshes dependencies, picking up any added since the last run, without
		/// touching the initialized flag or calling InitializeAsync.
		/// </summary>
		public async Task RefreshDependenciesAsync()
		{
			await CoreInitializeAsync(false);
		}

		/// <summary>
		/// Runs on every PublicInitializeAsync call, including the first, after initialization has
		/// finished.
		/// </summary>
		protected virtual async Task OnReentranceAsync()
		{
			await Task.CompletedTask;
		}

		public async Task PublicInitializeAsync()
		{
			if (WasNotInitialized())
			{
				string resouce = GetType() + "_AsyncInit";
				using (Resources.HasString(resouce) ? new BusyMessage.RegionByResource(resouce, false) : null)
					await CoreInitializeAsync(true);
			}
			else
			{
				// The flag is set when the first call starts, so this branch also runs while that
				// first call is still initializing.
				Loaded.Set(true);
				Loading.Set(false);
			}

			await OnReentranceAsync();
		}

		private bool WasNotInitialized()
		{
			// Exchange returns the previous value, so only one caller ever sees 0 and gets true;
			// every call marks the view model as initialized.
			int initialized_original = Interlocked.Exchange(ref _initialized, 1);
			return initialized_original == 0;
		}

		/// <summary>
		/// Activation happens at registration and DisposeManaged deactivates; services added after
		/// initialization join the next RefreshDependenciesAsync.
		/// </summary>
		public void AddDSDependency(IDataService ds)
		{
			_dependenciesDS.Add(ds);
			ds.Activate();
		}
		public void AddLazyDSDependency(IDataService ds)
		{
			_lazyDependenciesDS.Add(ds);
			ds.Activate();
		}
		public void AddHVMDependency(IHelperVM hvm)
		{
			_dependenciesHVM.Add(hvm);
			hvm.Activate();
		}
		/// <summary>
		/// Collection mappers take no part in refreshing; they are kept only to be disposed with
		/// the view model.
		/// </summary>
		public void AddCMDependency(ICollectionMapper cm)
		{
			_dependenciesCM.Add(cm);
		}

		protected override void DisposeManaged()
		{
			// In exit fast mode nothing is released here; only the base disposal runs.
			if (AppInitializer.Instance.ExitFastMode == false)
			{
				foreach (IDataServiceDependent dd in DependenciesDD)
					dd.Dispose();
				DependenciesDD.Clear();

				foreach (IDataServiceDependent dd in LazyDependenciesDD)
					dd.Dispose();
				LazyDependenciesDD.Clear();

				foreach (IDataServiceDependent dd in LazyDependenciesDI)
					dd.Dispose();
				LazyDependenciesDI.Clear();

				foreach (IDataService ds in _dependenciesDS)
					ds.Deactivate();
				// sorry, can not dispose `IDataService` object at this point
				_dependenciesDS.Clear();

				foreach (IDataService ds in _lazyDependenciesDS)
					ds.Deactivate();
				// sorry, can not dispose `IDataService` object at this point
				_lazyDependenciesDS.Clear();

				foreach (IHelperVM hvm in _dependenciesHVM)
				{
					hvm.Deactivate();
					// Helper view models are always deactivated but disposed only when they are
					// background and not pinned.
					if (hvm.Background && hvm.Pinned == false)
						hvm.Dispose();
				}
				_dependenciesHVM.Clear();

				foreach (ICollectionMapper cm in _dependenciesCM)
					cm.Dispose();
				_dependenciesCM.Clear();
			}

			base.DisposeManaged();
		}

		/// <summary>
		/// Sets every view model to loading, merges their dependency lists so a shared service is
		/// refreshed once, and runs InitializeAsync for all through WhenAllOptimizedAsync; Cleanup
		/// is not called on this path.
		/// </summary>
		private static async Task MassiveCoreInitializeAsync(bool fullInitialization, params AsyncInitViewModel[] vms)
		{
			foreach (AsyncInitViewModel vm in vms)
			{
				vm.Loaded.Set(false);
				vm.Loading.Set(true);
			}
			try
			{
				IEnumerable<IDataService> dependenciesDSs = vms.SelectMany(vm => vm.ComputeDependenciesDSs()).Distinct();
				await AllDataServices.Instance.RefreshSetAsync(dependenciesDSs, false);

				IEnumerable<IDataService> lazyDependenciesDSs = vms.SelectMany(vm => vm.ComputeLazyDependenciesDSs()).Distinct();
				//only start the execution
				AllDataServices.Instance.RefreshSetNoWait(lazyDependenciesDSs);

				if (fullInitialization)
					await vms.WhenAllOptimizedAsync(vm => vm.InitializeAsync());
			}
			finally
			{
				foreach (AsyncInitViewModel vm in vms)
				{
					vm.Loading.Set(false);
					vm.Loaded.Set(true);
				}
			}
		}

		public static async Task MassiveCodeInitializeAsync(params AsyncInitViewModel[] vms)
		{
			await MassiveCoreInitializeAsync(true, vms);
		}
		public static void MassiveCodeInitializeNoWait(params AsyncInitViewModel[] vms)
		{
			Task.Run(() => MassiveCodeInitializeAsync(vms));
		}
		public async Task MassiveRefreshDependenciesAsync(params AsyncInitViewModel[] vms)
		{
			await MassiveCoreInitializeAsync(false, vms);
		}
		public static async Task MassivePublicInitializeAsync(params AsyncInitViewModel[] vms)
		{
			if (vms.Length == 0)
				return;

			// ToArray runs WasNotInitialized once per view model, marking all of them initialized;
			// only those seen for the first time get full initialization.
			AsyncInitViewModel[] unitialized = vms.Where(vm => vm.WasNotInitialized()).ToArray();
			if (unitialized.Any())
			{
				// The busy-region resource comes from the first uninitialized view model's type,
				// even when the types differ.
				var type = unitialized.Select(vm => vm.GetType()).Distinct().First();
				string resouce = type + "_AsyncInit";
				using (Resources.HasString(resouce) ? new BusyMessage.RegionByResource(resouce, false) : null)
					await MassiveCodeInitializeAsync(unitialized);
			}

			// Flags are set for every view model, including ones initialized earlier, and
			// OnReentranceAsync then runs for all.
			foreach (AsyncInitViewModel vm in vms)
			{
				vm.Loading.Set(false);
				vm.Loaded.Set(true);
			}

			await vms.WhenAllOptimizedAsync(vm => vm.OnReentranceAsync());
		}

		public void ActivateDSs()
		{
		}
		public void DeactivateDSs()
		{
		}
	}
}
