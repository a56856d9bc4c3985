/*
 * Static hub relaying input device messages and speed changes to subscribers; null messages are
 * dropped, and handlers run synchronously on the raising thread.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Dental.Utils;

namespace Dental.VisLibPP.HID;
public static class HIDManager
{
  /// <summary>
  /// Static event: subscribers stay referenced until they unsubscribe.
  /// </summary>
  public static event EventHandler<HIDMessage> HIDEvent;

  public static void RaiseHIDEvent(object sender, HIDMessage hidMessage)
  {
    if (hidMessage == null)
    {
      return;
    }

    HIDEvent?.Invoke(sender, hidMessage);
  }

  public static event EventHandler<HIDMessageSpeed> HIDSpeedChanged;

  public static void RaiseHIDSpeedChanged(object sender, HIDMessageSpeed hidMessage)
  {
    if (hidMessage == null)
    {
      return;
    }

    HIDSpeedChanged?.Invoke(sender, hidMessage);
  }
}
