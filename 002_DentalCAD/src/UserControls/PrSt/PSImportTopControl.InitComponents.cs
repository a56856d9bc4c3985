/*
 * Supplies an empty public constructor and binds the base type's InitComponents hook to
 * InitializeComponent.
 */
using Dental.CAD.ViewModels.PrSt;
using System.Timers;

using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Nito.AsyncEx;
using Windows.Foundation;

namespace Dental.CAD.UserControls.PrSt
{
    public sealed partial class PSImportTopControl : PSImportTopControlT
    {
        /// <summary>
        /// The body is empty, so construction adds nothing beyond what the base constructor does.
        /// </summary>
        public PSImportTopControl()
        {
        }

        /// <summary>
        /// Whenever the base type invokes this hook, InitializeComponent runs; the constructor
        /// itself never calls it.
        /// </summary>
        protected override void InitComponents() => this.InitializeComponent();
    }
}
