/*
 * Tool view model that adds nothing to its base class; both constructors only pass their arguments
 * through to the base.
 */
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Grammar;
using Dental.VisLib.Managing;
using Dental.VisLib.XMLUtils;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Newtonsoft.Json;
using Windows.Foundation;

namespace Dental.CAD.ViewModels
{
    public class FunctionalAnalysisViewModel : ToolViewModelBase
    {
        /// <summary>
        /// The parameterless form passes CtorArgs.Default to the main constructor.
        /// </summary>
        public FunctionalAnalysisViewModel() : this(CtorArgs.Default) { }

        public FunctionalAnalysisViewModel(CtorArgs args) : base(args)
        {
        }
    }
}
