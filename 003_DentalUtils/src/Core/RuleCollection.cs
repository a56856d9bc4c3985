/*
 * Keeps a static registry of special field renderers keyed by each renderer's SpecialRendererId,
 * with a Guid lookup for text, boolean, numeric and numeric-enumerative fields. The static
 * constructor builds the four dictionaries and then fills them in Init. Only the text dictionary
 * receives entries, so the other three lookups return null for any ID.
 */
using System;
using System.Collections.Generic;
namespace Dental.Utils.Core;

public static class RuleCollection
{
    /// <summary>
    /// The dictionaries must exist before Init adds to them. An exception here makes every later
    /// use of the class throw TypeInitializationException.
    /// </summary>
    static RuleCollection()
    {
        _textRules = new ();
        _booleanRules = new ();
        _numericRules = new ();
        _numericEnumerativeRules = new();
        Init();
    }

    public static DentalProjectFieldRendererBase<Dynamic, JsonTextField> GetSpecialTextRenderer(Guid id)
    {
        if (_textRules.ContainsKey(id))
        {
            return _textRules[id];
        }
        
        return null;
    }

    public static DentalProjectFieldRendererBase<Dynamic, JsonNumericEnumerativeField> GetSpecialNumericEnumerativeRenderer(Guid id)
    {
        if (_numericEnumerativeRules.ContainsKey(id))
        {
            return _numericEnumerativeRules[id];
        }
        return null;
    }

    public static DentalProjectFieldRendererBase<Dynamic, JsonBooleanField> GetSpecialBooleanRenderer(Guid id)
    {
        if (_booleanRules.ContainsKey(id))
        {
            return _booleanRules[id];
        }

        return null;
    }

    public static DentalProjectFieldRendererBase<Parameter, JsonNumericField> GetSpecialNumericRenderer(Guid id)
    {
        if (_numericRules.ContainsKey(id))
        {
            return _numericRules[id];
        }

        return null;
    }

    private static void Init()
    {
        SolbeNorelectionRenderer solbeNorelectionRenderer = new();
        BDKeySizeRenderer bdKeySizeRenderer = new();
        // Add throws on a duplicate key, so two renderers reporting the same SpecialRendererId
        // would fail the type initializer.
        _textRules.Add(solbeNorelectionRenderer.SpecialRendererId, solbeNorelectionRenderer);
        _textRules.Add(bdKeySizeRenderer.SpecialRendererId, bdKeySizeRenderer);

    }

    private static Dictionary<Guid, DentalProjectFieldRendererBase<Dynamic, JsonTextField>> _textRules;
    private static Dictionary<Guid, DentalProjectFieldRendererBase<Dynamic, JsonBooleanField>> _booleanRules;
    private static Dictionary<Guid, DentalProjectFieldRendererBase<Parameter, JsonNumericField>> _numericRules;
    private static Dictionary<Guid, DentalProjectFieldRendererBase<Dynamic, JsonNumericEnumerativeField>> _numericEnumerativeRules;
}
