/*
 * Delegate type for an awaitable handler that receives one LTSFile and returns a Task.
 */
using Dental.Utils.Core.IO;
using System.Threading.Tasks;

namespace Dental.CAD
{
	public delegate Task AppStartFileCallbackAsync(LTSFile file);
}
