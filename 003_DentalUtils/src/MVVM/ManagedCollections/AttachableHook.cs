/*
 * Declares a hook delegate that receives a List of T and a cancellation token.
 */
namespace Dental.Utils.MVVM.ManagedCollections;

public class AttachableHook <T>
{
	public delegate void Hook(List<T> data, CancellationToken ct);
}
