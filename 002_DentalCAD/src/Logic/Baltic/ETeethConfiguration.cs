/*
 * Teeth configuration options. Undefined is -1, NoSelection is 0, and the actual choices follow
 * from 1.
 */
namespace Dental.CAD.Logic.Baltic
{
	public enum ETeethConfiguration
	{
		Undefined = -1, NoSelection, Premanufactured, Milled, Printed, PremanufacturedAll, PremanufacturedTeeth
	}
}
