/*
 * Turns raw HID input reports into HIDMessage state and republishes it on a periodic thread-pool
 * timer. Map writes translation, rotation or buttons into the single shared Message, chosen by the
 * report's first byte. messageLoop raises the HID event from that same Message under a lock.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;

using Dental.Utils.Core;
using Dental.VisLibPP.HID;

using Windows.Devices.HumanInterfaceDevice;
using Windows.System.Threading;

namespace Dental.CAD.HIDManager
{
	public class SpacemousePro : IDevice
    {
        private ThreadPoolTimer _timer;
        private bool _emptySend;
        private readonly HIDMessage Message;

        public SpacemousePro(TimeSpan timeIntervall)
        {
            _timer = ThreadPoolTimer.CreatePeriodicTimer(messageLoop, timeIntervall);
            Message = new HIDMessage();
            _emptySend = true;
        }

        private void messageLoop(ThreadPoolTimer timer)
        {
            lock(Message)
            {
                // Sends on every tick while input is present and once more on the first empty
                // tick, so listeners see the motion stop; later empty ticks are skipped until
                // input returns.
                if (!Message.IsEmpty || _emptySend == false)
                {
                    VisLibPP.HID.HIDManager.RaiseHIDEvent(this, Message);
                }

                _emptySend = Message.IsEmpty;
            }
        }
        
        public void Map([SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")] byte[] rawdata)
        {
            Vector3 v = Vector3.Zero;
            // The first byte is the report ID, which picks the part of the message the rest of the
            // report updates; unknown IDs are only logged.
            switch (rawdata[0])
            {
                case 0x01:
                    v = RawDataToVector(rawdata);
                    Message.Translation = v;
                    break;
                case 0x02:
                    v = RawDataToVector(rawdata);
                    Message.Rotation = v;
                    break;
                case 0x03:
                    HIDMessage.EButtons b = RawDataToEButtons(rawdata);
                    Message.Button = b;
                    break;
                default:
                    RunningLog.Instance.WriteLine(BitConverter.ToString(rawdata));
                    break;
            }
        }

        private static HIDMessage.EButtons RawDataToEButtons(byte[] rawdata)
        {
            return RawDataToEButtons(rawdata[1], rawdata[2], rawdata[3], rawdata[4], rawdata[5]);
        }
        
        private static HIDMessage.EButtons RawDataToEButtons(byte v1, byte v2, byte v3, byte v4, byte v5)
        {
            // Because + binds tighter than <<, this packs v1 to v4 big-endian with v1 highest:
            // bytes 00 00 01 02 give 0x0102 = 258.
            int vx1 = (((v1 << 8) + v2 << 8) + v3 << 8) + v4;
            return (HIDMessage.EButtons)vx1;
        }

        private static Vector3 RawDataToVector(byte[] rawdata)
        {
            return RawDataToVector(rawdata[1], rawdata[2], rawdata[3], rawdata[4], rawdata[5], rawdata[6]);
        }

        private static Vector3 RawDataToVector(byte xl, byte xh, byte yl, byte yh, byte zl, byte zh)
        {
            Vector3 v = Vector3.Zero;

            // Each axis is a little-endian signed 16-bit value: xl = 0xFF and xh = 0xFF give -256
            // + 255 = -1.
            v.X = xl + (short)(xh << 8);
            v.Y = yl + (short)(yh << 8);
            v.Z = zl + (short)(zh << 8);

            return v;
        }

        public void Dispose()
        {
            _timer?.Cancel();
            // Nulling the timer makes a second Dispose a no-op.
            _timer = null;
        }
    }
}
