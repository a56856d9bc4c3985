/*
 * Base configuration options. Undefined is -1, NoSelection is 0, and the actual choices follow
 * from 1.
 */
namespace Dental.CAD.Logic.Baltic
{
	public enum EBaseConfiguration
	{
		Undefined = -1, NoSelection, Printed, MilledLoad, MilledConfigurableLoad, MilledGeneric, StandardBase, MilledInj
	}
}
