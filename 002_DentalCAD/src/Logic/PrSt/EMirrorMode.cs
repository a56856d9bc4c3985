/*
 * Mirror modes, with Undefined at -1 and Normal at 0.
 */
namespace Dental.CAD.Logic.PrSt
{
	public enum EMirrorMode
	{
		Undefined = -1, Normal, DLP_Normal, LCD_Mirrored
	}
}
