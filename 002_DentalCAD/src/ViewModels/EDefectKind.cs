/*
 * Enumerates six mesh defect kinds; there is no Undefined member, so a default-initialized value
 * is SharpEdges.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Dental.CAD.Messages;
using Dental.Utils.MVVM.RelayCommands;
using Dental.CAD.Manager;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Dental.Utils.Core;
using FenneMex;
using Microsoft.UI.Xaml;

namespace Dental.CAD.ViewModels
{
	public enum EDefectKind
	{
		SharpEdges,
		Spikes,
		SelfIntersections,
		NonManifoldEdges,
		SmallCCs,
		Holes
	}
}
