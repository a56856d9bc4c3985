using System.Text;
using Dental.Utils;

namespace Dental.Utils.TestAutomation;
/// <summary>
/// This class provides a framework to ensure executions of code follow the same path in the case
/// of the Automation system. In normal mode, when testing mode is off, the results of all
/// executions producing the same 'uniqueID' are registered as one single file referenced with
/// the same 'uniqueID'. (The 'uniqueIDs' make it impossible to have to branches both concerned by
/// the same 'uniqueID'). That same file can then be used to ensure flow control when testing 
/// after changes are made to the code.
/// </summary>
public class CodeContracts : IAutomationEvent
{
    public const string Signature = "CC";

    public readonly string UniqueID;
    public readonly string Payload;

    internal CodeContracts(string uniqueID, string payload)
    {
        UniqueID = uniqueID;
        Payload = payload;
    }

    /// <summary>
    /// Writes "CC?payload?id". The payload comes before the ID here, and Deserialize reads the
    /// fields back in this same order, so both methods must change together.
    /// </summary>
    public void Serialize(StringBuilder dst)
    {
        dst.Append(Signature);
        dst.Append('?');
        dst.Append(Payload);
        dst.Append('?');
        dst.Append(UniqueID);
    }

    /// <summary>
    /// Returns null when the token at 'index' is not this signature. Otherwise 'index' is left on
    /// the last token consumed, here the unique ID.
    /// </summary>
    public IAutomationEvent? Deserialize(string[] content, ref int index)
    {
        if (content[index] != Signature)
            return null;

        var payload = content[++index];

        return new CodeContracts(content[++index], payload);
    }

    /// <summary>
    /// Declares a code contract for a typed variable.
    /// 
    /// During normal execution with ChangesCapture.Instance.Capture mode enabled, stores
    /// a serialized copy of 'value' so that all subsequent executions must produce the same
    /// serialized value to pass the contract.
    /// 
    /// During testing mode (Testing.Value == true), loads the previously captured value(s)
    /// and compares them against 'value' using EqualityComparer&lt;T&gt;.Default.
    /// Returns false on mismatch.
    /// 
    /// All executions that produce the same 'uniqueID' are then expected to also produce the
    /// same value.
    /// 
    /// Types without a registered ILosslessCodec cause an immediate error using ReportError,
    /// and the function returns true immediately.
    /// </summary>
    /// <typeparam name="T">Type of the variable being declared</typeparam>
    /// <param name="uniqueID">Must be unique across the entire codebase (use GUIDs)</param>
    /// <param name="value">Value to serialize or compare against the captured one</param>
    /// <returns>True if contract passed (or capture/codec issue occurred); false on mismatch during testing.</returns>
    public static bool Assert<T>(string uniqueID, T value)
        => Assert(uniqueID, value, EqualityComparer<T?>.Default.Equals);

    /// <summary>
    /// Declares a code contract for a typed variable.
    /// 
    /// During normal execution with ChangesCapture.Instance.Capture mode enabled, stores
    /// a serialized copy of 'value' so that all subsequent executions must produce the same
    /// serialized value to pass the contract.
    /// 
    /// During testing mode (Testing.Value == true), loads the previously captured value(s)
    /// and compares them against 'value' using the given comparer. Returns false on mismatch.
    /// 
    /// All executions that produce the same 'uniqueID' are then expected to also produce the
    /// same value.
    /// 
    /// Types without a registered ILosslessCodec cause an immediate error using ReportError,
    /// and the function returns true immediately.
    /// </summary>
    /// <typeparam name="T">Type of the variable being declared</typeparam>
    /// <param name="uniqueID">Must be unique across the entire codebase (use GUIDs)</param>
    /// <param name="value">Value to serialize or compare against the captured one</param>
    /// <param name="comparer">Comparer to use for the comparison during testing</param>
    /// <returns>True if contract passed (or capture/codec issue occurred); false on mismatch during testing.</returns>
    public static bool Assert<T>(string uniqueID, T value, Func<T, T, bool> comparer)
    {
        // Assert and Reuse share the same gating. Nothing is recorded or checked unless capture is
        // both enabled and active, or testing is on.
        var settings = ChangesCapture.Instance;

        // Testing takes priority over capture. When both are set, the stored value is compared and
        // nothing new is added.
        if (!(settings.Enabled.Value && settings.Capture.Value) && !settings.Testing.Value) 
            return true;

        var codec = LosslessStringification.Instance.GetCodec<T>();

        // Reporting a missing codec returns true so the flow is not counted as a deviation. The
        // error goes only to ReportError.
        if (codec == null)
        {
            settings.ReportError($"{nameof(CodeContracts)}.{nameof(Assert)}({uniqueID}) does not have a codec for type '{typeof(T).FullName}'");
            return true;
        }

        if (settings.Testing.Value)
        {
            // ConsumeCC taking no entry for this ID means execution reached this contract on a
            // different path from the captured run.
            if (settings.ConsumeCC(uniqueID, out var content))
            {
                var val = codec.ConvertBack(content);

                // The comparer may be null despite its type. In that case the default equality of
                // T is used.
                if (comparer?.Invoke(value, val) ?? EqualityComparer<T>.Default.Equals(value, val))
                    return true;

                settings.ReportError($"{nameof(CodeContracts)}.{nameof(Assert)}({uniqueID}) deviates to '{value}' from '{val}'");
            }
            else settings.ReportError($"{nameof(CodeContracts)}.{nameof(Assert)}({uniqueID}) branched out differently");

            // Both a mismatch and a missing entry return false after the error is reported.
            return false;
        }

        // Reached only in capture mode. The codec's text form is stored under the ID, and replay
        // compares against it in testing mode.
        settings.AddCC(uniqueID, codec.Convert(value));
        return true;
    }

    /// <summary>
    /// Creates a code contract on the existence of a value that can be reused during testing.
    ///
    /// During normal execution with ChangesCapture.Instance.Capture mode enabled, stores
    /// a serialized copy of 'value' so that all subsequent executions can retrieve it later.
    /// 
    /// During testing mode (Testing.Value == true), loads the previously captured value using
    /// the uniqueID. 
    /// 
    /// As with the Assert described above, any execution sharing the same 'uniqueID' must produce the same
    /// value.
    /// 
    /// Types without a registered ILosslessCodec cause an immediate error using ReportError,
    /// and the function returns the given 'value' immediately.
    /// </summary>
    /// <typeparam name="T">Type of value to remember</typeparam>
    /// <param name="uniqueID">Must be unique across the entire codebase (use GUIDs)</param>
    /// <param name="value">Value to serialize or retrieve</param>
    /// <returns>The given 'value', or the one captured during a previous run of the code.</returns>
    public static T Reuse<T>(string uniqueID, T value)
    {
        var settings = ChangesCapture.Instance;

        if (!(settings.Enabled.Value && settings.Capture.Value) && !settings.Testing.Value) 
            return  value;

        var codec = LosslessStringification.Instance.GetCodec<T>();

        if (codec == null)
        {
            settings.ReportError($"{nameof(CodeContracts)}.{nameof(Reuse)}({uniqueID}) does not have a codec for type '{typeof(T).FullName}'");
            return value;
        }

        if (settings.Testing.Value)
        {
            // In testing mode the captured value replaces the live one, so replay uses the
            // recorded data and not fresh input.
            if (settings.ConsumeCC(uniqueID, out var content)) 
                return codec.ConvertBack(content);

            settings.ReportError($"{nameof(CodeContracts)}.{nameof(Reuse)}({uniqueID}) branched out differently");

            // On a missing entry the live value is returned, so execution continues after the
            // report.
            return value;
        }

        settings.AddCC(uniqueID, codec.Convert(value));
        return value;
    }
}
