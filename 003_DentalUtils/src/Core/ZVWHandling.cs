/*
 * Reads an XML file as UTF-8 text, takes the text of every File element, and looks each one up as
 * a file name in the folder holding that XML file. Names that resolve go to the loaded list, names
 * whose lookup throws go to the not-found list, and a null result is dropped from both. A failure
 * while reading or parsing is logged, and whatever was gathered up to that point is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;
using System.Xml.Linq;


namespace Dental.Utils.Core
{                           
    public class ZVWHandling
    {
        public static async Task<Tuple<List<LTSFile>, List<string>>> CollectFilesFromXML(LTSFile zvwFile)
        {
            List<LTSFile> filesLoaded = new();
            List<string> filesNotFound = new();

            try
            {
                var content = 
                    await DataStorage.ReadTextFileAsync(
                        zvwFile,
                        true,
                        false,
                        UnicodeEncoding.Utf8
                    );

                var folder = await DataStorage.TryGetParentAsync(zvwFile);

                // Descendants finds File elements at any depth, and el.Value joins all text inside
                // one element.
                var fileNodes = XDocument.Parse(content).Descendants("File").ToList();
                foreach (var el in fileNodes)
                {
                    LTSFile refFile;

                    try
                    {
                        // If folder is null this call also throws, so every name ends up in
                        // filesNotFound.
                        refFile = await folder.GetFileAsync(el.Value);
                    }
                    catch (Exception) // file not found
                    {
                        filesNotFound.Add(el.Value);
                        continue;
                    }

                    if (refFile is null)
                    {
                        continue;
                    }

                    filesLoaded.Add(refFile);
                    refFile = null;
                }
            }
            catch
            {
                RunningLog.Instance.WriteLine($"Parsing error of the zvw file!");
            }


            return Tuple.Create(filesLoaded, filesNotFound);
        }
    }
}
