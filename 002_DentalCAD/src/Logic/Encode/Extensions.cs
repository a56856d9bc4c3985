/*
 * Builds jaw-specific file names for dental objects, using a prefix chosen by whether the object
 * belongs to the upper or lower jaw.
 */
using Dental.Utils;
using Dental.VisLibPP.Core;
using Dental.VisLibPP;

namespace Dental.CAD.Logic.Encode
{
    public static class Extensions
    {
        public static string GetPrefix(this eDentalObject o)
        {
            // An object that is neither upper nor lower keeps the empty prefix, which leaves a
            // bare name part in the results below.
            string prefix = string.Empty;

            if (o.IsUpper())
            {
                prefix = "upperjaw";
            }
            else if (o.IsLower())
            {
                prefix = "lowerjaw";
            }

            return prefix;
        }
        public static string GetStcFileName(this eDentalObject o, string projectName)
        {
            var FileName = Resources.GetString("EncodeJawSaveStcFileFormat", projectName, o.GetPrefix()).Replace("..", ".");

            return FileName;
        }

        public static string GetFileNameWithoutExtension(this eDentalObject o, string projectName)
        {
            // For project "Case" and a lower-jaw object this gives "Case-lowerjaw". Each double
            // dot is collapsed once, so "a..b" becomes "a.b".
            var FileNameWithoutExt = $"{projectName}-{o.GetPrefix()}".Replace("..", ".");

            return FileNameWithoutExt;
        }
    }
}
