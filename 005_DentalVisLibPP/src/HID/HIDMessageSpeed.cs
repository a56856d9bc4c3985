/*
 * Event data carrying new translation and rotation speeds for input devices.
 */
using System;

namespace Dental.VisLibPP.HID;

public class HIDMessageSpeed : EventArgs
{
  public int TranslationSpeed { get; set; }
  public int RotationSpeed { get; set; }
}
