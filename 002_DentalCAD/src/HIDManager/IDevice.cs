/*
 * Contract for a disposable device that accepts a buffer of raw bytes through Map.
 */
using System;

namespace Dental.CAD.HIDManager
{
	public interface IDevice : IDisposable
	{
		public void Map(byte[] rawdata);
	}
}
