/*
 * Wraps a string-to-string dictionary of settings and reads typed values from it, falling back to
 * a caller-given default when a key is absent or its text does not convert. The numeric getters
 * all pass a Convert method to one shared helper that parses with the invariant culture, while the
 * string getter returns the raw text unchanged.
 */
namespace FenneMex;

using System;
using System.Collections.Generic;
using System.Globalization;

public class Config
{

    protected readonly Dictionary<string, string> _config;

    public Config()
    {
        this._config = new Dictionary<string, string>();
    }
    public Config(Dictionary<string, string> config)
    {
        // Keeps the given dictionary itself rather than a copy, so entries added to it later are
        // still seen by the getters.
        this._config = config;
    }

    private T GetConvertedParam<T>(string paramName, Func<string, IFormatProvider, T> converter, T defaultVal) 
    {
        if (!this._config.TryGetValue(paramName, out var paramVal))
        {
            return defaultVal;
        }

        try
        {
            // The invariant culture makes "2.5" parse with a dot in every locale; out-of-range
            // text such as "70000" for a ushort throws and lands in the catch, which prints the
            // error and returns the default.
            return converter(paramVal, CultureInfo.InvariantCulture);
        }
        catch (Exception ex) 
        {
            Console.WriteLine("Parameter '{0}' cannot be converted in the configuration file of the encrypted CTB format. Used the default value of {1}.", paramName, defaultVal);
            Console.WriteLine(ex.ToString());
            return defaultVal;
        }
    }

    public float GetFloatParam(string paramName, float defaultVal = 0)
    {
        return GetConvertedParam(paramName, Convert.ToSingle, defaultVal);
    }

    public int GetIntParam(string paramName, int defaultVal = 0)
    {
        return GetConvertedParam(paramName, Convert.ToInt32, defaultVal);
    }

    public uint GetUIntParam(string paramName, uint defaultVal = 0)
    {
        return GetConvertedParam(paramName, Convert.ToUInt32, defaultVal);
    }

    public ushort GetUInt16Param(string paramName, ushort defaultVal = 0)
    {
        return GetConvertedParam(paramName, Convert.ToUInt16, defaultVal);
    }

    public string GetStringParam(string paramName, string defaultVal = "")
    {
        return this._config.TryGetValue(paramName, out var paramVal)
            ? paramVal
            : defaultVal;
    }

}
