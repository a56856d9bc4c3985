/*
 * Holds the outcome of an IO call in one of three states: not processed (Failed), processed with
 * no value (negative), or processed with a result.
 */
namespace Dental.Utils.Core.IO;

public class IOResult<T>
{
    public static readonly IOResult<T> Failed;
    public static readonly IOResult<T> NegativeResult;
    public readonly bool Processed;
    public readonly bool IsNegative;
    public readonly T? Result;

    static IOResult()
    {
        // Both shared instances are built once per closed type T and carry default(T) as Result.
        Failed = new IOResult<T>(false, default, false);
        NegativeResult = new IOResult<T>(true, default, true);
    }

    internal IOResult(bool processed, T result, bool isNegative)
    {
        Processed = processed;
        Result = result;
        IsNegative = isNegative;
    }

    public IOResult(T result) : this(true, result, false)
    {

    }

    public override string ToString()
    {
        if (!Processed) return "Failed";
        if (!IsNegative) return Result!.ToString()!;
        return "Negative result";
    }
}
