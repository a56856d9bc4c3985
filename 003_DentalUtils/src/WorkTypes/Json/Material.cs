/*
 * Represents a material entry in the configuration: its CAM type, colour, image, document links,
 * hidden flag, linked abutment types and property values. Changing CamTypeId refills
 * CamTypeDecomposedIDs from the decomposed id. The image is kept as a serialized form (_imageJson)
 * and a loaded form (_image), with ExternalResourceHandler converting between them.
 * MaterialProperties joins the stored Material2Property links with the property definitions from
 * Configuration, so it returns an empty list until Configuration is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dental.Utils.Core;
using Dental.Utils.Interfaces;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.WorkTypes.ExternalResources;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace Dental.Utils.WorkTypes.Json;

public class Material : ConfigObject<string>, IExtendedListViewItem
{
    /// <summary>
    /// The abutment type ids are serialized into this readonly collection instance rather than into
    /// a replacement.
    /// </summary>
    [JsonProperty]
    public readonly CompatibleSynchronizedCollection<Guid> MaterialAbutmentTypeIds = new();

    [JsonProperty]
    public readonly CompatibleSynchronizedCollection<Material2Property> Properties = new();

    private string _safetyDataSheetLink;
    private string _instructionsForUseLink;
    private string _camTypeId;
    private ConfigObject<string> _color;
    private string _imageJson; // Base64 data of the image / Blank data if an external resource is used.
    private string _image; // Complete image (either loaded from Base64 data or external resource
    private bool? _noBridgeConnectors;
    private bool _isHiddenFromUser;
    private int _orderNr = 999;
    private Configuration _configuration;
    private bool _isEnabled;

    /// <summary>
    /// Ids derived from CamTypeId, rebuilt by its setter; they are never serialized.
    /// </summary>
    [JsonIgnore]
    public readonly ObservableCollection<Guid> CamTypeDecomposedIDs = new();

    public Material() 
    { 

    }

    /// <summary>
    /// Configuration is assigned before CamTypeId. Colour is copied by value into a new object, and
    /// each property link is deep-copied through the Material2Property copy constructor.
    /// </summary>
    public Material(Material source)
        : base(source)
    {
        Configuration = source.Configuration;

        CamTypeId = source.CamTypeId;

        if (source.Color != null)
        {
            Color = new ConfigObject<string>() { Value = source.Color.Value };
        }

        ImageJson = source._imageJson;
        Image = source.Image;
        NoBridgeConnectors = source.NoBridgeConnectors;
        IsHiddenFromUser = source.IsHiddenFromUser;
        SafetyDataSheetLink = source.SafetyDataSheetLink;
        InstructionsForUseLink = source.InstructionsForUseLink;

        Properties.Clear();

        foreach (var p in source.Properties)
        {
            Properties.Add(new Material2Property(p));
        }

        MaterialAbutmentTypeIds.Clear();

        foreach (var s in source.MaterialAbutmentTypeIds)
        {
            MaterialAbutmentTypeIds.Add(s);
        }
    }

    [JsonProperty]
    public string SafetyDataSheetLink
    {
        get => _safetyDataSheetLink;
        set => Set(ref _safetyDataSheetLink, value);
    }

    [JsonProperty]
    public string InstructionsForUseLink
    {
        get => _instructionsForUseLink;
        set => Set(ref _instructionsForUseLink, value);
    }

    /// <summary>
    /// Order -999 makes this property appear ahead of the other properties when the material is
    /// written.
    /// </summary>
    [JsonProperty(Order = -999)]
    public string CamTypeId
    {
        get => _camTypeId;
        set
        {
            // The decomposed list is refreshed only when Set reports a change, so assigning the
            // same id twice leaves CamTypeDecomposedIDs as it is.
            if (Set(ref _camTypeId, value))
            {
                var idList = CamType.DecomposeCamTypeInfo(value);

                CamTypeDecomposedIDs.UIClear();
                CamTypeDecomposedIDs.UIAddRange(idList);
            }
        }
    }

    [JsonProperty]
    public ConfigObject<string> Color
    {
        get => _color;
        set => Set(ref _color, value);
    }

    /// <summary>
    /// This private property is serialized under the name "Image". On write, the getter lets
    /// ExternalResourceHandler decide what to emit from the loaded image and the stored data. On
    /// read, the raw text is interned into _imageJson.
    /// </summary>
    [JsonProperty("Image", ObjectCreationHandling = ObjectCreationHandling.Reuse)]
    private string ImageJson
    {
        get => ExternalResourceHandler.Data.SetImage(GetType().Name, ShortName, nameof(Image), Image, _imageJson);
        set => _imageJson = StringInterner.Instance.Intern(value);
    }

    [JsonIgnore]
    public string Image 
    {
        get 
        { 
            // The image is loaded lazily, once, from the serialized data or an external resource.
            // It stays cached unless the load returned null, in which case the next access tries
            // again.
            _image ??= 
                    ExternalResourceHandler.Data.GetImage(GetType().Name, ShortName, nameof(Image), _imageJson, string.Empty); 
            
            return _image; 
        }
        set 
        { 
            value = StringInterner.Instance.Intern(value);
            Set(ref _image, value); 
        } 
    }

    // Workaround for saving images properly
    public void ImageHack(string img)
    {
        img = StringInterner.Instance.Intern(img);
        _imageJson = img;
        _image = img;
    }

    [JsonProperty]
    public bool? NoBridgeConnectors
    {
        get => _noBridgeConnectors;
        set => Set(ref _noBridgeConnectors, value);
    }

    [JsonProperty]
    public bool IsHiddenFromUser
    {
        get => _isHiddenFromUser;
        set => Set(ref _isHiddenFromUser, value);
    }
    /// <summary>
    /// OrderNr defaults to 999, is not serialized and raises no change notification.
    /// </summary>
    [JsonIgnore]
    public int OrderNr
    {
        get => _orderNr;
        set => _orderNr = value;
    }

    [JsonIgnore]
    public IEnumerable<MaterialProperty> MaterialProperties
    {
        get
        {
            // Each read builds new MaterialProperty objects, so edits to the returned items do not
            // flow back into Properties. Each link is matched to its definition by
            // MaterialPropertyId, then gets the link's loose values and copies of its categories.
            List<MaterialProperty> materialProperties = new();
            if (Configuration == null)
            {
                return materialProperties;
            }

            var allProperties = Configuration.GetMaterialProperties();

            foreach (var m2P in Properties)
            {
                var materialProperty = new MaterialProperty(allProperties.FirstOrDefault(x => x.Id == m2P.MaterialPropertyId));
                materialProperty.PropertyValues.AddRange(m2P.PropertyValues);
                materialProperty.PropertyValueCategories.AddRange(m2P.PropertyValueCategories.Select(x => new MaterialPropertyValuesCategory(x)));

                materialProperties.Add(materialProperty);
            }
            return materialProperties;
        }
    }

    [JsonIgnore]
    public Configuration Configuration
    {
        get => _configuration;
        set
        {
            _configuration = value;

            // Passes the current id back through the CamTypeId setter, which rebuilds
            // CamTypeDecomposedIDs only if Set reports a change.
            CamTypeId = _camTypeId;
        }
    }
    [JsonIgnore]
    public WorkType WorkType { get; set; }

    [JsonIgnore]
    public string ColorUI
    {
        get => Color?.Value;
        set
        {
            // Creates the Color object on first use, so binding code can write a colour string
            // without handling a null Color.
            if (Color == null)
            {
                Color = new ConfigObject<string>() { Value = value };
            }
            else
            {
                Color.Value = value;
            }
        }
    }

    public override bool IsReadyForSave => !string.IsNullOrEmpty(ShortName);
    public bool IsEnabled
    {
        get => _isEnabled;
        set => Set(ref _isEnabled, value);
    }

    public override void CopyTo(ConfigObject<string> destination)
    {
        base.CopyTo(destination);

        if (destination is Material material)
        {
            material.Configuration = Configuration;
            material.CamTypeId = CamTypeId;
            material.NoBridgeConnectors = NoBridgeConnectors;
            material.IsHiddenFromUser = IsHiddenFromUser;
            material.SafetyDataSheetLink = SafetyDataSheetLink;
            material.InstructionsForUseLink = InstructionsForUseLink;

            // Color
            Color ??= new ConfigObject<string>();
            material.Color ??= new ConfigObject<string>();
            Color.CopyTo(material.Color);

            material.ImageJson = _imageJson;
            material.Image = Image;

            // Properties
            var p = Properties.Elements;
            material.Properties.Clear();
            foreach (var t in p)
            {
                material.Properties.Add(new Material2Property(t as Material2Property));
            }

            // MaterialAbutmentTypeIds
            var s = MaterialAbutmentTypeIds.Elements;
            material.MaterialAbutmentTypeIds.Clear();
            foreach (var r in s)
            {
                material.MaterialAbutmentTypeIds.Add((Guid)r);
            }
        }
    }

    public override void Reset()
    {
        base.Reset();

        // Configuration is cleared after CamTypeId, so the final CamTypeId pass inside the
        // Configuration setter sees a null id.
        Color = null;
        ImageJson = null;
        Image = null;
        CamTypeId = null;
        NoBridgeConnectors = false;
        IsHiddenFromUser = false;
        Configuration = null;
        SafetyDataSheetLink = null;
        InstructionsForUseLink = null;
    }
}
