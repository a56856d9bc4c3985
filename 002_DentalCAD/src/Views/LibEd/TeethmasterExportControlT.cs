/*
 * Fixes the typed user control base to TeethmasterExportVM as an abstract class, passing false for
 * both constructor flags.
 */
using System.Xml.Serialization;

using Dental.Utils;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.LibEd {
  public abstract class TeethmasterExportControlT : TypedUserControl<ViewModels.LibEd.TeethmasterExportVM> {

    protected TeethmasterExportControlT() : base(false, false) { }

  }
}
