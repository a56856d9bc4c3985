/*
 * Describes the URL and branding settings for one brand, keyed by ID and BrandID with an optional
 * GroupID. Every property is explicitly opted in to Json.NET. Most fields are optional: nullable
 * strings for URLs, names, colours and links, and nullable Guids, plus a few flags and defaults
 * such as country, language and dental notation.
 */
using System;
using Newtonsoft.Json;

namespace Dental.Utils.SuiteAPI.Models;

public class WebUrlMapping
{
    /// <summary>
    /// Unlike most fields, ID and BrandID are non-nullable Guids, so a value missing from the JSON
    /// cannot be told apart from an explicitly empty one.
    /// </summary>
    [JsonProperty] public Guid    ID                         { get; set; }
    [JsonProperty] public Guid    BrandID                    { get; set; }
    [JsonProperty] public string? BrandName                  { get; set; }
    [JsonProperty] public Guid?   GroupID                    { get; set; }
    /// <summary>
    /// URLs are held as plain strings, so no format is checked when the JSON is deserialized.
    /// </summary>
    [JsonProperty] public string? PortalUrl                  { get; set; }
    [JsonProperty] public string? WebManagerUrl              { get; set; }
    [JsonProperty] public string? LandingPageSubUrl          { get; set; }
    [JsonProperty] public string? WebManagerName             { get; set; }
    [JsonProperty] public string? ManagerName                { get; set; }
    [JsonProperty] public string? ProductionSuite            { get; set; }
    [JsonProperty] public string? ContactUrl                 { get; set; }
    /// <summary>
    /// CanRegisterWeb, DesignAndProductionActive and BulkUploadActive are plain bools, so they read
    /// false when the JSON omits them.
    /// </summary>
    [JsonProperty] public bool    CanRegisterWeb             { get; set; }
    [JsonProperty] public string? BrandColor                 { get; set; }
    [JsonProperty] public string? BrandColorBright           { get; set; }
    [JsonProperty] public Guid?   LogoOnlyID                 { get; set; }
    [JsonProperty] public Guid?   LogoOnlyBrightID           { get; set; }
    [JsonProperty] public Guid?   LogoAndNameID              { get; set; }
    [JsonProperty] public Guid?   LogoAndNameBrightID        { get; set; }
    [JsonProperty] public Guid?   BrandLogoOnlyID            { get; set; }
    [JsonProperty] public Guid?   BrandLogoOnlyBrightID      { get; set; }
    [JsonProperty] public Guid?   CarouselImage1ID           { get; set; }
    [JsonProperty] public Guid?   CarouselImage2ID           { get; set; }
    [JsonProperty] public Guid?   CarouselImage3ID           { get; set; }
    [JsonProperty] public string? TermsAndConditionsLink     { get; set; }
    [JsonProperty] public string? TermsOfCancelationLink     { get; set; }
    [JsonProperty] public Guid?   WorktypeDefinitionID       { get; set; }
    [JsonProperty] public Guid?   ImplantLibraryID           { get; set; }
    [JsonProperty] public Guid?   DefaultCountryID           { get; set; }
    /// <summary>
    /// A nullable int, unlike the string DefaultDentalNotation; null means no value was given.
    /// </summary>
    [JsonProperty] public int?    DefaultLanguage            { get; set; }
    [JsonProperty] public bool    DesignAndProductionActive  { get; set; }
    [JsonProperty] public bool    BulkUploadActive           { get; set; }
    [JsonProperty] public string? DefaultDentalNotation      { get; set; }
    [JsonProperty] public Guid?   ResellerIdOverwrite        { get; set; }
}
