/*
 * Defines the view model for gnathometer library items, using the gnathometer library instance as
 * its data source. Before the base initialisation runs, it registers class overrides in the shared
 * overrides instance. These overrides map jaw, selected-teeth master and gum-and-base meshes to
 * "GnathometerMesh", and tooth meshes to "GnathometerMeshAddition".
 */
using System;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;

#nullable enable

namespace Dental.CAD.ViewModels.CuTr
{
    public class GnathometerViewModel : BaseItemViewModel<Gnathometers, Gnathometer>
    {
        public GnathometerViewModel() : this(CtorArgs.Default)
        {
        }

        public GnathometerViewModel(CtorArgs args) : base(args)
        {
        }
        /// <summary>
        /// Supplies the shared gnathometer library instance that the base item view model reads its
        /// items from.
        /// </summary>
        protected override Dental.VisLib.Managing.IBaseItemsLPL<Gnathometers, Gnathometer> GetLibrary() => Dental.VisLib.Managing.GnathometersLPL.Instance;

protected override async Task InitializeAsync()
        {
            // The overrides are registered before base initialisation so that anything the base
            // sets up already sees the gnathometer mesh classes.
            var overrides = Dental.VisLibPP.XMLUtils.ClassOverrides.Instance;
            overrides.AddOverride("solbeNorelectUpperJaw", "GnathometerMesh");
            overrides.AddOverride("solbeNorelectLowerJaw", "GnathometerMesh");
            overrides.AddOverride("Upper_SelectedTeethMaster_UMesh", "GnathometerMesh");
            overrides.AddOverride("Lower_SelectedTeethMaster_UMesh", "GnathometerMesh");
            overrides.AddOverride("Upper_GumAndBase_UMesh", "GnathometerMesh");
            overrides.AddOverride("Lower_GumAndBase_UMesh", "GnathometerMesh");
            // Upper and lower teeth meshes get a separate override class from the jaw and gum
            // meshes above.
            overrides.AddOverride("Upper_Teeth_UMesh", "GnathometerMeshAddition");
            overrides.AddOverride("Lower_Teeth_UMesh", "GnathometerMeshAddition");
            await base.InitializeAsync();
        }
    }
}
