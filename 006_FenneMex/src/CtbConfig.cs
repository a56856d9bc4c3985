/*
 * Builds a Config from a text stream holding one key:value pair per line.
 */
namespace FenneMex;

using System.Collections.Generic;
using System.IO;

public class CtbConfig : Config
{

    public CtbConfig() { }

    public CtbConfig(Stream configFile) : base(GetDictionary(configFile)) { }

    private static Dictionary<string, string> GetDictionary(Stream configFile)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        using StreamReader reader = new StreamReader(configFile);
        while (reader.Peek() > 0)
        {
            string[] data = reader.ReadLine()!.Split(':');
            // Lines with no colon or with more than one colon are dropped; a key seen twice makes
            // Add throw.
            if (data.Length == 2)
            {
                result.Add(data[0], data[1]);
            }
        }
        return result;
    }

}
