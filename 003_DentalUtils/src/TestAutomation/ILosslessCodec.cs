/*
 * Codec contract that reports the type it operates on.
 */
using System;

namespace Dental.Utils.TestAutomation
{
    public interface ILosslessCodec
    {
        Type OperationalType { get; }        
    }
}
