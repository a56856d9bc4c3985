/*
 * Binds the item to the renderer that matches its dental or tool object, picked from a collection
 * given at construction or on list updates.
 */
using System.Collections.Generic;
using System.Linq;



using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;



namespace Dental.CAD.ViewModels.VisibilityList;

public partial class VisibilityItem
{

    private readonly eDentalObject           _dentalObject;
    private readonly eToolObject             _toolObject;

    private readonly RendererBase?           _rObject;

    private readonly D3DApp?                 _target;


    private RendererBase?               _renderer;

    /// <summary>
    /// A null collection clears the renderer. Otherwise only items with a dental object and no tool
    /// object rebind, and finding no match also clears it.
    /// </summary>
    public void RebindD(IReadOnlyCollection<RendererBase>? rs)
    {
        if (rs is null)
        {
            ChangeRenderer(null);
            return;
        }

        if (_dentalObject.IsNull())
            return;

        if (_toolObject != default)
            return;

        ChangeRenderer(rs.FirstOrDefault(r => r.CurrentDentalObject == _dentalObject));
    }

    /// <summary>
    /// Only items with a tool object rebind; a null collection or no matching renderer clears the
    /// renderer.
    /// </summary>
    public void RebindT(IReadOnlyCollection<RendererBase>? rs)
    {
        if (rs is null)
        {
            ChangeRenderer(null);
            return;
        }

        if (_toolObject == default)
            return;

        ChangeRenderer(rs.FirstOrDefault(r => r.CurrentToolObject == _toolObject));
    }

    private VisibilityItem? _parent;
}
