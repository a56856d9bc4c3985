/*
 * Event data for one input device report: translation, rotation and pressed buttons, all zero or
 * None when constructed.
 */
using System;
using System.Numerics;

namespace Dental.VisLibPP.HID;
public class HIDMessage : EventArgs
{
  /// <summary>
  /// Each member is a separate bit, so several buttons combine with | and are tested with a mask or
  /// HasFlag.
  /// </summary>
  [Flags]
  public enum EButtons
  {
    None = 0,
    Shift = 0x001,
    Ctrl = 0x002,
    ViewRollCCW = 0x004,
    Esc = 0x4000,
    Alt = 0x8000,
    ViewRollCW = 0x10000,
    Button1 = 0x100000,
    Button2 = 0x200000,
    Button3 = 0x400000,
    Button4 = 0x800000,
    ViewFit = 0x2000000,
    ViewTop = 0x4000000,
    Menu = 0x1000000,
    ViewRight = 0x10000000,
    ViewFront = 0x20000000,
  }

  public HIDMessage()
  {
    Translation = new Vector3();
    Rotation = new Vector3();
    Button = EButtons.None;
  }

  public Vector3 Translation { get; set; }

  public Vector3 Rotation { get; set; }

  public EButtons Button { get; set; }


  public bool IsEmpty => Button == EButtons.None && Rotation == Vector3.Zero && Translation == Vector3.Zero;
}
