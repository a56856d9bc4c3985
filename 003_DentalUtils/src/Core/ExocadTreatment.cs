/*
 * Base for treatment types that write a JSON treatment onto a tooth as named dynamic entries,
 * looking up work types and materials in a configuration. AddTreatmentToExistingTooth handles a
 * tooth that already has a reconstruction: it compares the implant-based flags of the old and new
 * work types and hands off to one of two helpers. Each helper adds a connection entry, a material
 * entry and rendered fields, all tagged with a ParentParamRef attribute.
 * AddNestedImplantBasedWorktype does the same for a work type whose short name carries its implant
 * base as the last word. Subclasses supply AddTreatment and can raise property-change events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dental.Utils.WorkTypes.Json;
namespace Dental.Utils.Core;

public abstract class ExocadTreatment : INotifyPropertyChanged
{
    public abstract void AddTreatment(JsonWorkObject workObject, JsonTreatment treatment, Configuration workTypeConfiguration, bool isMultiDie = false, int shiftedTooth = 0);
    public event PropertyChangedEventHandler? PropertyChanged;

    
    protected void AddTreatmentToExistingTooth(ToothBase tooth, JsonTreatment treatment, Configuration workTypeConfiguration, bool isConstructionInfo = false, JsonImplantInfo implantInfo = null)
    {
        // Unless called for construction info, adds a MesialConnector entry whose value is "true"
        // when the tooth has none yet and "false" when one already exists.
        if(!isConstructionInfo)
        {
            var mesialConnector = tooth.Dynamics.FirstOrDefault(x => x.Name == "MesialConnector");
            tooth.AddDynamic(
                "MesialConnector",
                mesialConnector == null ? "true" : "false",
                string.Empty
            );
        }

        List<WorkType> workTypesList = workTypeConfiguration.GetWorkTypes().ToList();

        // The existing type is matched by the tooth's reconstruction type and the new one by the
        // treatment's short name, both against ShortName.
        var existingTreatmentWorkTypes = workTypesList.FirstOrDefault(x => x.ShortName == tooth.ReconstructionType);
        var newTreatmentWorkTypes = workTypesList.FirstOrDefault(x => x.ShortName == treatment.WorkType.ShortName);
	    
        // Nothing is added when the types are equal, when both or neither are implant-based, or
        // when the new one is nested; only a switch of implant basis in either direction reaches a
        // helper.
        if(existingTreatmentWorkTypes.ShortName == newTreatmentWorkTypes.ShortName)
        {
            return;
        }
        
        if(existingTreatmentWorkTypes.IsImplantBased == newTreatmentWorkTypes.IsImplantBased)
        {
            return;
        }
        if(newTreatmentWorkTypes.IsNestedWorktype == true)
        {
            return;
        }
        
        // A non-implant tooth receiving an implant-based treatment also gets implant info and the
        // treatment's boolean fields through this helper.
        if(existingTreatmentWorkTypes.IsImplantBased == false && newTreatmentWorkTypes.IsImplantBased == true)
        {
            AddTreatmentImplantBasedToNotImplantBased(tooth, treatment, workTypeConfiguration, implantInfo);
            return;
        }

        // now we are in the case: existingTreatmentWorkTypes.IsImplantBased == true && newTreatmentWorkTypes.IsImplantBased == false
	    AddNotImplantBasedTreatmentToImplantBased(tooth, treatment, workTypeConfiguration);
    }
    
    
    /// <summary>
    /// For a nested work type the implant base is the last space-separated word of its short name,
    /// so " X Y " gives "Y"; nothing is added when no work type has that short name.
    /// </summary>
    protected void AddNestedImplantBasedWorktype(ToothBase tooth, JsonTreatment treatment, Configuration workTypeConfiguration, JsonImplantInfo implantInfo = null)
    {
        var workTypesEnumerable = workTypeConfiguration.GetWorkTypes();
        
        string implantBasedShortName = ExtractImplantBaseShortNameFromNestedWorktypesNaming(treatment.WorkType.ShortName);
        var implantBasedWorkType = workTypesEnumerable.FirstOrDefault(x => x.ShortName == implantBasedShortName);
        // Here the connection entry is always named ImplantType, and that same name is the
        // ParentParamRef of every entry added below.
        string paramRef = "ImplantType";
        
        if(implantBasedWorkType != null)
        {
            var materialsEnumerable = workTypeConfiguration.GetMaterials();
            var materialForTheImplantBasedAddedTreatment = materialsEnumerable.FirstOrDefault(x => x.ShortName == treatment.Material.ShortName);
            Dynamic f11 = new()
            {
                Name = paramRef,
                Value = implantBasedWorkType.ShortName
            };
	    
            Dynamic f21 = null;
            // A post-and-core base, matched case-insensitively, stores its material under
            // MaterialPostAndCore, and every other base uses MaterialAbutment.
            if(string.Equals(implantBasedWorkType.ShortName, "postandcore", StringComparison.OrdinalIgnoreCase))
            {
                 f21 = new()
                 {
                     Name = "MaterialPostAndCore",
                     Value = materialForTheImplantBasedAddedTreatment.ShortName
                 };
	    
            }
            else
            {
                 f21 = new()
                 {
                     Name = "MaterialAbutment",
                     Value = materialForTheImplantBasedAddedTreatment.ShortName
                 };
	    
            }
        
            // The ParentParamRef attribute ties the material entry to the connection entry named
            // by paramRef.
            f21.Attributes.Add(
                new DynamicAttribute
                {
                    Name = "ParentParamRef",
                    Value = paramRef
                }
            );
        
            tooth.AddDynamic(f11);
            tooth.AddDynamic(f21);
        
            AddImplantInfo(tooth, implantInfo);
        
            // Only boolean fields are rendered on this path, each tagged with the same parent
            // reference.
            var boolRenderer = new DefaultBooleanDentalProjectFieldRenderer();
            foreach (var boolField in treatment.BooleanFields)
            {
                var d = boolRenderer.Render(tooth.ToothNumber, boolField);
                d.Attributes.Add(
                    new DynamicAttribute
                    {
                        Name = "ParentParamRef",
                        Value = paramRef
                    }
                );
                tooth.AddDynamic(d);
            }
        }
    }
        
    /// <summary>
    /// Used when an implant-based tooth receives a non-implant treatment; the connection and
    /// material entries describe the existing implant-based work type and the tooth's current
    /// material, not the new treatment.
    /// </summary>
    protected void AddNotImplantBasedTreatmentToImplantBased(ToothBase tooth, JsonTreatment treatment, Configuration workTypeConfiguration)
    {
        var workTypesList = workTypeConfiguration.GetWorkTypes().ToList();
        var implantBasedExistingTreatmentWorkTypes = workTypesList.FirstOrDefault(x => x.ShortName == tooth.ReconstructionType);
        var notImplantBasedTreatmentWorkType = workTypesList.FirstOrDefault(x => x.ShortName == treatment.WorkType.ShortName);
        string paramRef = string.Empty;

        var materialsEnumerable = workTypeConfiguration.GetMaterials();
        var materialForTheImplantBasedExistingTreatment = materialsEnumerable.FirstOrDefault(x => x.ShortName == (tooth as ITooth)?.Material);
        // The connection name comes from the new work type's ConnectedWorkTypes entry whose ID
        // matches the existing work type, and falls back to ImplantType when there is no such
        // entry.
        paramRef = notImplantBasedTreatmentWorkType.ConnectedWorkTypes.FirstOrDefault(x => x.WorkTypeId == implantBasedExistingTreatmentWorkTypes.Id)?.ConnectType ?? "ImplantType";
        Dynamic f11 = new()
        {
            Name = paramRef,
            Value = implantBasedExistingTreatmentWorkTypes.ShortName
        };
	    
        Dynamic f21 = null;
        if(string.Equals(implantBasedExistingTreatmentWorkTypes.ShortName, "postandcore", StringComparison.OrdinalIgnoreCase))
        {
             f21 = new()
             {
                 Name = "MaterialPostAndCore",
                 Value = materialForTheImplantBasedExistingTreatment.ShortName
             };
	    
        }
        else
        {
             f21 = new()
             {
                 Name = "MaterialAbutment",
                 Value = materialForTheImplantBasedExistingTreatment.ShortName
             };
	    
        }

        f21.Attributes.Add(
            new DynamicAttribute
            {
                Name = "ParentParamRef",
                Value = paramRef
            }
        );
        
        tooth.AddDynamic(f11);
        tooth.AddDynamic(f21);
        
        
        // Only text fields are rendered on this path, each carrying the same ParentParamRef as the
        // material entry.
        var textRenderer = new DefaultTextDentalProjectFieldRenderer();
        foreach (var textField in treatment.TextFields)
        {
            var t = textRenderer.Render(tooth.ToothNumber, textField);
            t.Attributes.Add(
                new DynamicAttribute
                {
                    Name = "ParentParamRef",
                    Value = paramRef
                }
            );
            tooth.AddDynamic(t);
        }
    }
    
    /// <summary>
    /// Adds a FilenameImplantGeometry entry, then a library descriptor only when library and type
    /// are both non-blank, joined with " : " and extended by a non-blank subtype; for example, L, T
    /// and S give "L : T : S".
    /// </summary>
    private void AddImplantInfo(ToothBase tooth, JsonImplantInfo implantInfo)
    {
        if(implantInfo == null || tooth == null) 
        {
            return;
        }
        
        var implantInfoDynamicsFilenameImplantGeometry = new Dynamic
        {
            Name = "FilenameImplantGeometry",
            Value = implantInfo?.Geometry,
        };
        tooth.AddDynamic(implantInfoDynamicsFilenameImplantGeometry);
        
        
        if(string.IsNullOrWhiteSpace(implantInfo?.Library) == false) 
        {
            if(string.IsNullOrWhiteSpace(implantInfo?.Type) == false) 
            {
                var implantInfoDynamicsImplantLibraryEntryDescr = new Dynamic
                {
                    Name = "ImplantLibraryEntryDescriptor",
                    Value = implantInfo?.Library + " : " + implantInfo?.Type
                };

                if(string.IsNullOrWhiteSpace(implantInfo?.Subtype) == false) 
                {
                    implantInfoDynamicsImplantLibraryEntryDescr.Value
                        = implantInfoDynamicsImplantLibraryEntryDescr.Value + " : " + implantInfo?.Subtype;
                }
                tooth.AddDynamic(implantInfoDynamicsImplantLibraryEntryDescr);
            }
        }
        
    }

    protected void AddTreatmentImplantBasedToNotImplantBased(ToothBase tooth, JsonTreatment treatment, Configuration workTypeConfiguration, JsonImplantInfo implantInfo = null)
    {
        var workTypesList = workTypeConfiguration.GetWorkTypes().ToList();
        var notImplantBasedExistingTreatmentWorkTypes = workTypesList.FirstOrDefault(x => x.ShortName == tooth.ReconstructionType);
        var implantBasedTreatmentWorkType = workTypesList.FirstOrDefault(x => x.ShortName == treatment.WorkType.ShortName);
        string paramRef = string.Empty;

        var materialsEnumerable = workTypeConfiguration.GetMaterials();
        var materialForTheImplantBasedAddedTreatment = materialsEnumerable.FirstOrDefault(x => x.ShortName == treatment.Material.ShortName);
        // The lookup here runs the other way: the existing non-implant type's ConnectedWorkTypes
        // is searched for the new implant-based type's ID, again defaulting to ImplantType.
        paramRef = notImplantBasedExistingTreatmentWorkTypes.ConnectedWorkTypes.FirstOrDefault(x => x.WorkTypeId == implantBasedTreatmentWorkType.Id)?.ConnectType ?? "ImplantType";
        Dynamic f11 = new()
        {
            Name = paramRef,
            Value = implantBasedTreatmentWorkType.ShortName
        };
	    
        Dynamic f21 = null;
        if(string.Equals(implantBasedTreatmentWorkType.ShortName, "postandcore", StringComparison.OrdinalIgnoreCase))
        {
             f21 = new()
             {
                 Name = "MaterialPostAndCore",
                 Value = materialForTheImplantBasedAddedTreatment.ShortName
             };
	    
        }
        else
        {
             f21 = new()
             {
                 Name = "MaterialAbutment",
                 Value = materialForTheImplantBasedAddedTreatment.ShortName
             };
	    
        }

        // Unlike the reverse case, this path adds implant info and renders both text and boolean
        // fields.
        AddImplantInfo(tooth, implantInfo);

        f21.Attributes.Add(
            new DynamicAttribute
            {
                Name = "ParentParamRef",
                Value = paramRef
            }
        );

        
        tooth.AddDynamic(f11);
        tooth.AddDynamic(f21);

        var textRenderer = new DefaultTextDentalProjectFieldRenderer();
        foreach (var textField in treatment.TextFields)
        {
            var t = textRenderer.Render(tooth.ToothNumber, textField);
            t.Attributes.Add(
                new DynamicAttribute
                {
                    Name = "ParentParamRef",
                    Value = paramRef
                }
            );
            tooth.AddDynamic(t);
        }

        var boolRenderer = new DefaultBooleanDentalProjectFieldRenderer();
        foreach (var boolField in treatment.BooleanFields)
        {
            var d = boolRenderer.Render(tooth.ToothNumber, boolField);
            d.Attributes.Add(
                new DynamicAttribute
                {
                    Name = "ParentParamRef",
                    Value = paramRef
                }
            );
            tooth.AddDynamic(d);
        }
    }

    /// <summary>
    /// Trims the name, splits it on single spaces and returns the first piece, so " X Y " becomes
    /// "X"; a name without spaces returns itself, and null returns null.
    /// </summary>
    protected static string? ExtractShortNameFromNestedWorktypesNaming(string? shortName)
    {
        return shortName?.TrimStart().TrimEnd().Split(" ")?.First(); 
    }
    
    public static string? ExtractImplantBaseShortNameFromNestedWorktypesNaming(string? shortName)
    {
        return shortName?.TrimStart().TrimEnd().Split(" ")?.Last(); 
    }

    protected void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
