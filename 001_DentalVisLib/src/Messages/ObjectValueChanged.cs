/*
 * Event arguments pairing a dental object with a changed value of any type.
 */
using System;
using Dental.VisLibPP.Core;

namespace Dental.VisLib.Messages
{
    public class ObjectValueChanged<T>
      : EventArgs
    {
        public eDentalObject DentalObject;
        public T Value;
    }
}
