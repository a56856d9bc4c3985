/*
 * Holds a definition read from an XML element: name, color, kind, vertex selection mode,
 * conditions and point restrictions. Validate runs after every change to keep Kind and
 * VerticesSelection consistent, so a selection mode forces the matching kind. Instances sort by
 * kind, selection, style suffix and name. CheckConditions decides from a zero-based tooth index
 * whether the definition applies, and PassRestrictions filters hit-test results through the
 * attached delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Renderers.Primitive;

namespace Dental.VisLibPP.Interaction;

public class OnToothObject : IComparable<OnToothObject>
{
  /// <summary>
  /// Declaration order fixes the numeric values that CompareTo sorts by; None is an alias of
  /// Nothing, not a separate value.
  /// </summary>
  public enum EKind
  {
    Nothing,
    Point,
    OpenCurve,
    ClosedCurve,
    Region,
    Vector,
    AddPoints,
    AddCurves,
    EditPointsCurves,
    VerticesSelection,
    PointPairs,
    Readonly,
    MovePointsOnly,
    PointPairsEx,
    VertexSelection,
    RemoveCurves,
    PickCurve,
    /// <summary>
    /// Kinds that the renderers and view models name; None stands for Nothing.
    /// </summary>
    AnnotationRulerDistance,
    Arch,
    Artefact,
    Bleaching,
    Composite,
    Default,
    DoubleEntity,
    Edit,
    EditEx,
    FixObject,
    Gum,
    Line,
    MandibularDensity,
    ModifyPolyline,
    MultiplePoints,
    NoContact,
    NoEdit,
    OcclusionAssistant,
    Path,
    Plane,
    Polyline,
    Polyline2,
    PolylineClosed,
    PolylineOpen,
    PolylineSelect,
    PrintStudioImport,
    RemovePolyline,
    RootPivot,
    Void,
    Supports,
    None = Nothing,
  }

  /// <summary>
  /// Region and None are aliases of INTERNAL_Region and Nothing, so each pair holds the same value.
  /// </summary>
  public enum EVerticesSelection
  {
    Nothing,
    LassoStraightThroughEvenOdd,
    LassoVisibleEvenOdd,
    LassoStraightThroughNonZero,
    LassoVisibleNonZero,
    LassoStraightThroughScanLine,
    LassoVisibleScanLine,
    BrushStraightThrough,
    BrushVisible,
    INTERNAL_Region,
    CropTooth,
    Region = INTERNAL_Region,
    None = Nothing,
  }

  /// <summary>
  /// Used for Name in CompareTo, so names differing only in case sort as equal.
  /// </summary>
  public const StringComparison NameComparison = StringComparison.OrdinalIgnoreCase;

  /// <summary>
  /// Divides the zero-based tooth index in CheckConditions: the quotient picks the jaw quarter and
  /// the remainder the tooth within it.
  /// </summary>
  public const int TeethPerSide = 7;

  private EKind _kind;

  private EVerticesSelection _verticesSelection = EVerticesSelection.Nothing;

  /// <summary>
  /// Third sort key in CompareTo, compared ordinally; null sorts before any text.
  /// </summary>
  public string StyleOverrideSuffix;

  public OnToothObject() {}

  public OnToothObject(string name)
  {
    Name = name;
  }

  public string Name { get; private set; }
  public string Color { get; private set; }

  public OnToothObject PointObject { get; set; }

  public IPropertyByType<bool> PolylineClosureProperty { get; set; }

  public bool PolylineClosure => PolylineClosureProperty?.ReadonlyValue ?? true;

  public readonly List<PointRenderer.Restriction> PointRestrictions = [];
  public readonly List<PointRenderer.RestrictionOddEven> PointRestrictionsOddEven = [];

  /// <summary>
  /// Kind Region forces INTERNAL_Region. Otherwise any selection other than Nothing forces the kind
  /// to Region or VerticesSelection, so setting Kind to Point while the selection is BrushVisible
  /// leaves Kind as VerticesSelection.
  /// </summary>
  void Validate()
  {
    if (_kind == EKind.Region)
    {
      _verticesSelection = EVerticesSelection.INTERNAL_Region;
    }
    else if (_verticesSelection != EVerticesSelection.Nothing)
    {
      _kind = _verticesSelection == EVerticesSelection.INTERNAL_Region ? EKind.Region : EKind.VerticesSelection;
    }
  }

  public EVerticesSelection VerticesSelection
  {
    get { return _verticesSelection; }
    set
    {
      _verticesSelection = value;
      Validate();
    }
  }

  public EKind Kind
  {
    get { return _kind; }
    set
    {
      _kind = value;
      Validate();
    }
  }

  /// <summary>
  /// Orders by kind, then selection, both by enum value, then suffix, then name; other must not be
  /// null.
  /// </summary>
  public int CompareTo(OnToothObject other)
  {
    int result = _kind.CompareTo(other._kind);
    if (result != 0) return result;

    result = _verticesSelection.CompareTo(other._verticesSelection);
    if (result != 0) return result;

    result = string.Compare(StyleOverrideSuffix, other.StyleOverrideSuffix, StringComparison.Ordinal);
    if (result != 0) return result;

    return string.Compare(Name, other.Name, NameComparison);
  }

  public string Conditions { get; set; }
  public bool Required { get; set; }

  public const string XMLTitle = "OnToothObject";

  public const string NameElem = "Name";
  public const string ColorElem = "Color";
  public const string StyleOverrideSuffixElem = "StyleOverrideSuffix";

  public const string KindElem = "Kind";
  public const string VerticesSelectionElem = "VerticesSelection";
  public const string ConditionsElem = "Conditions";
  public const string RequiredElem = "Required";

  /// <summary>
  /// Returns null for an element with another name. Both enum fields are set directly and Validate
  /// runs once afterwards, so the order of the Kind and VerticesSelection elements does not matter;
  /// unparsable enum text falls back to Nothing.
  /// </summary>
  static public OnToothObject ParseXML(XElement e)
  {
    if (e.Name != XMLTitle) return null;

    OnToothObject result = new OnToothObject();

    var nameElem = e.Element(NameElem);
    if (nameElem != null) result.Name = nameElem.Value;

    var color = e.Element(ColorElem);
    if (color != null) result.Color = color.Value;

    var kindElem = e.Element(KindElem);
    if (kindElem != null) result._kind = kindElem.Value.AsEnum<EKind>() ?? default;

    var verticesSelectionElem = e.Element(VerticesSelectionElem);
    if (verticesSelectionElem != null) result._verticesSelection = verticesSelectionElem.Value.AsEnum<EVerticesSelection>() ?? default;

    result.Validate();

    var styleOverrideSuffixElem = e.Element(StyleOverrideSuffixElem);
    if (styleOverrideSuffixElem != null) result.StyleOverrideSuffix = styleOverrideSuffixElem.Value;

    var conditionsElem = e.Element(ConditionsElem);
    if (conditionsElem != null) result.Conditions = conditionsElem.Value;

    var requiredElem = e.Element(RequiredElem);
    if (requiredElem != null)
    {
      // Required is true both when the element is missing and when its text is not a boolean.
      result.Required = requiredElem.Value.AsBool() ?? true;
    }
    else
    {
      result.Required = true;
    }

    return result;
  }

  /// <summary>
  /// Returns true if all restrictions are passed.
  /// If no restrictions exists returns true
  /// </summary>
  /// <param name="h"></param>
  /// <param name="oddEven">true if result is odd, false if even</param>
  /// <returns></returns>
  public bool PassRestrictions(Application3D.HitTestResult h, bool oddEven)
  {
    return PointRestrictions.All(r => r(h))
        && PointRestrictionsOddEven.All(r => r(h, oddEven));
  }

  /// <summary>
  /// Returns true if no conditions are set or any condition matches the given tooth.
  /// </summary>
  /// <param name="numTeeth">Zero-based tooth index, or -1</param>
  /// <returns></returns>
  public bool CheckConditions(int numTeeth)
  {
    bool condMet = false;
    var conditions = Conditions;
    if (string.IsNullOrEmpty(conditions))
    {
      condMet = true;
    }
    else
    {
      // Index 9 gives tooth 9 % 7 + 1 = 3 and jaw 9 / 7 = 1, so the candidates are Tooth3,
      // SideLeft and JawUpper. Index -1 keeps tooth -1 and leaves side and jaw empty, giving
      // Tooth-1, Side and Jaw.
      int tooth = numTeeth;
      if (tooth != -1)
      {
        tooth %= TeethPerSide; // Convert number to one side
        ++tooth;               // Convert to one-based index
      }

      int jaw = numTeeth / TeethPerSide; // 0 is upper right, 3 lower right.

      string side = string.Empty;
      if (numTeeth != -1)
      {
        // Quarters 0 and 3 are the right side; 1 and 2 are the left.
        side = jaw switch
        {
          0 or 3 => "Right",
          _ => "Left"
        };
      }

      string jawCond = string.Empty;
      if (numTeeth != -1)
      {
        // Quarters 0 and 1 are upper; 2 and 3 are lower.
        jawCond = jaw < 2 ? "Upper" : "Lower";
      }
      // Entries are split on semicolons and line breaks. One entry equal to a candidate, ignoring
      // case, meets the whole set, so "Tooth3;JawLower" is met for index 9.
      string[] cond = conditions.Split([';','\r','\n'], StringSplitOptions.RemoveEmptyEntries);
      foreach (var s in cond)
      {
        if (string.Equals(s, "Tooth" + tooth, StringComparison.OrdinalIgnoreCase))
        {
          condMet = true;
        }

        if (string.Equals(s, "Side" + side, StringComparison.OrdinalIgnoreCase))
        {
          condMet = true;
        }

        if (string.Equals(s, "Jaw" + jawCond, StringComparison.OrdinalIgnoreCase))
        {
          condMet = true;
        }
      }
    }

    return condMet;
  }
}
