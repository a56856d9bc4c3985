/*
 * Rebuilds the shared tool tooth list on the AbutmentCollection singleton from the current
 * project's work objects, giving each matching object an empty ToothListElement keyed by its
 * number. The list is cleared first, so it only ever reflects the latest run. With no project
 * loaded it ends up empty and the step still reports success.
 */
using Dental.CAD.Logic.Encode;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;

namespace Dental.CAD.ViewModels.Encode
{
    using Models;

    public class EncodeBuildListVM : GenericToolViewModel
    {

        public EncodeBuildListVM( CtorArgs args ) : base( args )
        { 

        }

        protected override Task<bool> ExecuteCoreAsync()
        {
            var tml = AbutmentCollection.Instance.ToolToothList;

            tml.Clear();

            foreach ( var wo in GetWorkObjectsFromProject() )
            {
                tml.Add( wo.Number, new ToothListElement() );
            }

            return Task.FromResult( true );
        }

        private IEnumerable<JsonWorkObject> GetWorkObjectsFromProject()
        {
            IEnumerable<JsonWorkObject> result = new List<JsonWorkObject>();

            if ( App.Current.ProjectFile.Value is not { } proj )
                return result;

            // The nested-worktype test ignores ApplyType, while the implant-based test only counts
            // for work objects whose ApplyType is not Tooth.
            return proj.WorkObjects.Where( w => ( w.ApplyType != JsonApplyType.Tooth && w.Treatments.Count > 0 && w.Treatments.FirstOrDefault( t => t.WorkType.IsImplantBased ) is not null )
                                                 || w.Treatments.FirstOrDefault( t => t.WorkType.IsNestedWorktype ) is not null );
        }
    }
}
