/*
 * Value type for one entry of FormatFactory's table. It pairs a work type name with a file
 * extension, an export format and a slicing option.
 */
namespace Dental.CAD.Logic.PrSt.FileFormats
{
    public struct PrintFileFormat
    {
        public string WorkTypeName { get; set; }
        public string Extension { get; set; }
        public EPrintExportFormat Format { get; set; }
        public ESlicingOption SlicingOption { get; set; }

        public PrintFileFormat(string workType, string extension, EPrintExportFormat format, ESlicingOption slicingOption)
        {
            WorkTypeName = workType;
            Extension = extension;
            Format = format;
            SlicingOption = slicingOption;
        }
    }
}
