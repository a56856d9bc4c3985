/*
 * Two small contracts: a hover reaction that returns text, and a read-only info string property.
 */
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.VisLibPP.Renderers;

public interface IHoverRenderer
{
	string ReactToHover();
}

public interface IInfoRenderer
{
	IPropertyByType<string> InfoRO { get; }
}
