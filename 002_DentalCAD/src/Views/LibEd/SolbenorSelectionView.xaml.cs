/*
 * Gives the export and review views public parameterless constructors that add no setup.
 */
namespace Dental.CAD.Views.LibEd
{
    public sealed partial class TeethmasterExportView
    {
        public TeethmasterExportView() { }
    }

    public sealed partial class TeethmasterReviewView
    {
        public TeethmasterReviewView() { }
    }
}
