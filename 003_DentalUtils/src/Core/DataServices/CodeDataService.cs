/*
 * Builds a DataService whose behaviour comes entirely from delegates: the refresh, an extra
 * condition check, the dependency response and the obsolescence test. CtorArgs bundles these
 * delegates for the public constructor. A parent parameterized service can be attached after
 * construction. When one is attached, casting changes to dependents is forwarded to that parent,
 * and without one it does nothing.
 */
using Dental.Utils.MVVM.ManagedProperties;
using System.Threading.Tasks;

namespace Dental.Utils.Core.DataServices
{
    public class CodeDataService<TData, TKey> : DataService<TData, TKey>, ICodeDataService where TData: class where TKey: IEquatable<TKey>
    {
        /// <summary>
        /// Returns the loaded items and a timestamp; RefreshImplAsync returns this task unchanged.
        /// </summary>
        private readonly Func<Task<(IReadOnlyCollection<TData> data, DateTime time)>> _refresher;
        private readonly Func<bool> _checker;
        private readonly Func<bool>? _ifObsolete;

        private IParameterizedDataService? _parent;
        private readonly Func<Task> _dependencyResponder;

        public CodeDataService(CtorArgs args) : this(args.Key, args.Sync, args.OnChange, args.Refresher, args.Checker, args.DependencyResponder, args.IfObsolete, args.NameSuffix)
        {
        }

        private CodeDataService(Func<TData, TKey> key, Func<TData, TData, bool> sync, Action? onChange, Func<Task<(IReadOnlyCollection<TData> data, DateTime time)>> refresher,
            Func<bool> checker, Func<Task> dependencyResponder, Func<bool>? ifObsolete, string nameSuffix)
            : base(key, sync, onChange, nameSuffix)
        {
            _refresher = refresher;
            _checker = checker;
            _dependencyResponder = dependencyResponder;
            _ifObsolete = ifObsolete;
        }

        protected override Task<(IReadOnlyCollection<TData>, DateTime)> RefreshImplAsync()
        {
            return _refresher();
        }

        protected override bool CheckConditions()
        {
            // The custom checker runs first; if it returns false, the base conditions are never
            // evaluated.
            return _checker() && base.CheckConditions();
        }

        public override Task RespondToDependenciesAsync()
        {
            return _dependencyResponder();
        }

        public void SetParentDataService(IParameterizedDataService parent)
        {
            // Can be called again at any time; the last parent set wins.
            _parent = parent;
        }

        protected override async Task OnCastChanges2DependentAsync()
        {
            // With no parent set, the cast completes without doing anything.
            if (_parent != null)
                await _parent.CastChanges2DependentsAsync();
        }

        public override bool CheckIfObsolete()
        {
            // If no obsolescence delegate was supplied, the service is never reported obsolete.
            return _ifObsolete?.Invoke()??false;
        }

        /// <summary>
        /// Groups the constructor delegates so the public constructor takes a single argument that
        /// it unpacks in a fixed order.
        /// </summary>
        public class CtorArgs
        {
            public readonly Func<TData, TKey> Key;
            public readonly Func<TData, TData, bool> Sync;
            public readonly Action? OnChange;
            public readonly Func<Task<(IReadOnlyCollection<TData> data, DateTime time)>> Refresher;
            public readonly Func<bool> Checker;
            public readonly Func<Task> DependencyResponder;
            public readonly Func<bool>? IfObsolete;
            public readonly string NameSuffix;

            public CtorArgs(Func<TData, TKey> key, Func<TData, TData, bool> sync, Action onChange, Func<Task<(IReadOnlyCollection<TData> data, DateTime time)>> refresher, Func<bool> checker, Func<Task> dependencyResponder, Func<bool>? ifObsolete, string nameSuffix)
            {
                Key = key;
                Sync = sync;
                OnChange = onChange;
                Refresher = refresher;
                Checker = checker;
                DependencyResponder = dependencyResponder;
                IfObsolete = ifObsolete;
                NameSuffix = nameSuffix;
            }
        }
    }
}
