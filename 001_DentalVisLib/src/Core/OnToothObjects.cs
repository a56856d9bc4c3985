/*
 * Keeps the list of on-tooth objects, combining built-in entries chosen by the application mode
 * with entries read once from moduleconfig/ToothObjects.xml. Compute rebuilds the list when the
 * mode property changes and after loading. It publishes the result by swapping a volatile
 * reference, so readers always get a complete list.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Interaction;
using Nito.AsyncEx;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Dental.VisLib.Core
{
    [Singleton]
    public class OnToothObjects
    {
        public IReadOnlyList<OnToothObject> ToothObjects => _toothObjects;
        /// <summary>
        /// Case-insensitive lookup by name. Returns null when nothing matches.
        /// </summary>
        public OnToothObject Get(string name) => _toothObjects.FirstOrDefault(to => string.Equals(to.Name, name, System.StringComparison.OrdinalIgnoreCase));

        private readonly List<OnToothObject> _fromFile = new List<OnToothObject>();
        private volatile List<OnToothObject> _toothObjects = new List<OnToothObject>();

        private OnToothObjects()
        {
            _onlyOnce = new AsyncLazy<int>(LoadOnlyOnceAsync);
            // Registers Compute for changes to the app mode. The constructor itself does not call
            // Compute.
            new ChangeResponse<EAppMode>(Dental.Utils.Resources.AppModeProperty, p => Compute(), false);
        }

        void Compute()
        {
            // The lock on _fromFile serializes rebuilds with the file load. UnifiedDesigner gets
            // ReadOnly and TranslationRotation, Scanner and SmileDesigner get only ReadOnly, and
            // any other mode gets only TranslationRotation. File entries follow these.
            lock (_fromFile)
            {
                var toothObjects = new List<OnToothObject>();
                var mode = Dental.Utils.Resources.AppModeProperty.Value;
                if (mode == EAppMode.UnifiedDesigner || mode == EAppMode.Scanner || mode == EAppMode.SmileDesigner) 
                    toothObjects.Add(D3DApp.ReadOnly);

                if (mode != EAppMode.Scanner && mode != EAppMode.SmileDesigner)
                    toothObjects.Add(D3DApp.TranslationRotation);
                toothObjects.AddRange(_fromFile);
                _toothObjects = toothObjects;
            }

        }

        private readonly AsyncLazy<int> _onlyOnce;

        /// <summary>
        /// All callers share one load task, so the file is read only once, even with concurrent
        /// calls.
        /// </summary>
        public Task LoadAsync()
        {
            return _onlyOnce.Task;
        }

        /// <summary>
        /// A missing folder, file or root element ends the load quietly, with no entries added.
        /// </summary>
        private async Task<int> LoadOnlyOnceAsync()
        {
            var folder = await DataStorage.InstalledLocation.GetLTSAsync();
            if (null == folder)
            {
                return 0;
            }

            folder = await folder.TryGetFolderAsync("moduleconfig");
            if (null == folder)
            {
                return 0;
            }

            var file = await folder.TryGetFileAsync("ToothObjects.xml");
            if (null == file)
            {
                return 0;
            }

            var xelem = XDocument.Parse(await DataStorage.ReadTextFileAsync(file)).Root;
            if (null == xelem)
            {
                return 0;
            }

            var list = new List<OnToothObject>();
            foreach (var xobject in xelem.Elements())
            {
                // Elements for which ParseXML returns null are skipped. The rest are sorted before
                // being appended and published through Compute.
                var to = OnToothObject.ParseXML(xobject);
                if (null != to)
                {
                    list.Add(to);
                }
            }
            list.Sort();
            lock (_fromFile)
                _fromFile.AddRange(list);
            Compute();

            return 0;
        }

        public static OnToothObjects Instance => Nested.SingletonInstance;

        private class Nested
        {
            internal static readonly OnToothObjects SingletonInstance;

            static Nested()
            {
                SingletonInstance = new OnToothObjects();
            }
        }
    }
}
