/*
 * Singleton whose construction refreshes the application title whenever the user changes and
 * switches the refresh dispatcher on in silent mode. The instance is held in a static field of a
 * nested class and created by that field's initializer, so the constructor runs once. Initialized
 * is a plain flag that this class never sets itself.
 */
using Dental.CAD.Logic;
using Dental.CAD.Logic.ModulesPlugins;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.License;
using Dental.Utils.MVVM;
using Dental.Utils.ViewModels;
using Dental.VisLibPP.FileFormats;
using Microsoft.UI.Xaml;
using System.Threading.Tasks;
using Windows.Graphics.Printing3D;

namespace Dental.CAD.Core
{
    [Singleton]
	public class InitSteps
	{
        private InitSteps()
		{
            // The title is updated synchronously, so the handler returns an already completed
            // task.
            UserAccount.Instance.OnUserChangeAsync.Add(() =>
            {
                App.Current.SetApplicationTitle();
                return Task.CompletedTask;
            });

            var rd = RefreshDispatcher.Instance;
            rd.SilentMode.Set(true);
            rd.Enable();
        }

        public bool Initialized { get; set; }

        public static InitSteps Instance => Nested.SingletonInstance;
        private class Nested
        {
            public Nested() { }

            static internal readonly InitSteps SingletonInstance = new InitSteps();
        }
    }
}
