/*
 * Converts renderers to and from a JSON object whose "Type" property names the renderer class and
 * whose second property either links to a binary blob kept by ExternalHistoryStorage or carries
 * the data inline as text. WriteJson always writes the linked form. A CorelessMeshRenderer gets
 * its own fixed binary layout of vertices, indices, attribute and region triples and data path.
 * Any other IJSONRenderer writes a length-prefixed UTF-16 data path followed by its own
 * SerializeToBinary output. ReadJson accepts either form, building ordinary renderers through the
 * Generators table and CorelessMeshRenderer through its own branch, and calls FillBuffers on each
 * RendererBase before returning it.
 */
namespace Dental.VisLibPP.Renderers;
using System.Text;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers.Primitive;
using Newtonsoft.Json;

/// <exclude />
public class RendererBaseJSON : JsonConverter<RendererBase>
{
    /// <summary>
    /// Factory table keyed by renderer class name; each entry builds a renderer on
    /// D3DApp.MainInstance with a white front diffuse base material and the given data path.
    /// ReadJson matches keys ignoring case, so a renderer type that must be readable needs an entry
    /// here. CorelessMeshRenderer has no entry and is read by a separate branch.
    /// </summary>
    private static readonly Dictionary<string, Func<string, IJSONRenderer?>> Generators;

    /// <summary>
    /// Delimiter for the inline text form, where vertices, indices and attribute and region triples
    /// are stored as comma-separated lists.
    /// </summary>
    public const char Separator = ',';

    static RendererBaseJSON()
    {
        Generators = new Dictionary<string, Func<string, IJSONRenderer?>>
        {
            { nameof(CylindersRenderer), dataPath => new CylindersRenderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(ConesRenderer), dataPath => new ConesRenderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(SpheresRenderer), dataPath => new SpheresRenderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(GlyphsRenderer), dataPath => new GlyphsRenderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(RaftType1Renderer), dataPath => new RaftType1Renderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(RaftType2Renderer), dataPath => new RaftType2Renderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(RaftType3Renderer), dataPath => new RaftType3Renderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(RaftType4Renderer), dataPath => new RaftType4Renderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(RaftType6Renderer), dataPath => new RaftType6Renderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(RaftType7Renderer), dataPath => new RaftType7Renderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(MaterialCylindersRenderer), dataPath => new MaterialCylindersRenderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(MaterialConesRenderer), dataPath => new MaterialConesRenderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(MaterialSpheresRenderer), dataPath => new MaterialSpheresRenderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(CarvingType1Renderer), dataPath => new CarvingType1Renderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
            { nameof(CarvingType2Renderer), dataPath => new CarvingType2Renderer(D3DApp.MainInstance) { BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White }, DataPath = dataPath } },
        };
    }


    /// <summary>
    /// Writes {"Type": name, "Link": key}, where the key is what
    /// ExternalHistoryStorage.Instance.Save returns for the byte builder passed to it; ReadJson
    /// later passes that key to Load. A value that is neither a CorelessMeshRenderer nor an
    /// IJSONRenderer, including null, throws ArgumentException.
    /// </summary>
    public override void WriteJson(JsonWriter writer, RendererBase? value, JsonSerializer _)
    {
        writer.WriteStartObject();

        writer.WritePropertyName("Type");
        switch (value)
        {
            // Switch cases are tested in order, so a CorelessMeshRenderer takes this branch even
            // if it also implements IJSONRenderer.
            case CorelessMeshRenderer castedRenderer:
            {
                writer.WriteValue(nameof(CorelessMeshRenderer));
                writer.WritePropertyName("Link");
                writer.WriteValue(ExternalHistoryStorage.Instance.Save(() =>
                {
                    var shortSerialization = castedRenderer.ShortSerialization;
                    var dataPathBytes = Encoding.Unicode.GetBytes(value.DataPath ?? string.Empty);
                    // The capacity is only a size estimate: 2 header bytes, then an int32 count
                    // plus payload per section, assuming 12 bytes per vertex in short form and 48
                    // otherwise, 4 per index and 12 per attribute or region triple. Example: 2
                    // short vertices, 3 indices, no triples and an empty path give
                    // 2+4+24+4+12+4+4+4 = 58 bytes.
                    var saveList = new List<byte>(2 + 4 + value.ExtVertices.Length * (shortSerialization ? 12 : 48) + 4 + value.ExtIndices.Length * 4 + 4 + castedRenderer.GetAttachedAttributes().Length * 3 * 4 + 4 + castedRenderer.GetAttachedRegions().Length * 3 * 4 + 4 + dataPathBytes.Length);
                    // A leading byte written as 1, which ReadJson skips without checking, then the
                    // short-serialization flag as 0 or 1, which decides how every vertex below is
                    // encoded and how ReadJson decodes it.
                    saveList.Add(1);
                    saveList.Add((byte)(shortSerialization ? 1 : 0));

                    var vertices = value.ExtVertices;
                    // Each section starts with its element count as a 4-byte int in machine byte
                    // order from BitConverter, which ReadJson reads back with
                    // BitConverter.ToInt32.
                    saveList.AddRange(BitConverter.GetBytes(vertices.Length));
                    foreach (var v in vertices)
                    {
                        if (shortSerialization)
                            v.SerializeToShort(saveList);
                        else
                            v.SerializeTo(saveList);
                    }

                    var indices = value.ExtIndices;
                    saveList.AddRange(BitConverter.GetBytes(indices.Length));
                    foreach (var i in indices)
                        saveList.AddRange(BitConverter.GetBytes(i));

                    var attributes = castedRenderer.GetAttachedAttributes();
                    saveList.AddRange(BitConverter.GetBytes(attributes.Length));
                    // Each attribute is three int32 values, From, To and Attribute, in that order;
                    // regions below use the same triple layout.
                    foreach (var i in attributes)
                    {
                        saveList.AddRange(BitConverter.GetBytes(i.From));
                        saveList.AddRange(BitConverter.GetBytes(i.To));
                        saveList.AddRange(BitConverter.GetBytes(i.Attribute));
                    }

                    var regions = castedRenderer.GetAttachedRegions();
                    saveList.AddRange(BitConverter.GetBytes(regions.Length));
                    foreach (var i in regions)
                    {
                        saveList.AddRange(BitConverter.GetBytes(i.From));
                        saveList.AddRange(BitConverter.GetBytes(i.To));
                        saveList.AddRange(BitConverter.GetBytes(i.Attribute));
                    }

                    // The data path goes last as a byte-length prefix followed by its UTF-16
                    // bytes, so "ab" is stored as the length 4 plus 4 bytes.
                    saveList.AddRange(BitConverter.GetBytes(dataPathBytes.Length));
                    saveList.AddRange(dataPathBytes);

                    return saveList.ToArray();
                }));
                break;
            }

            // Generic layout: the int32 byte length of the UTF-16 data path, the path bytes, then
            // whatever the renderer appends in SerializeToBinary. ReadJson strips the path prefix
            // and hands the rest to DeserializeFromBinary at the following offset.
            case IJSONRenderer castedRenderer:
            {
                // This type string must match a Generators key, ignoring case, or ReadJson rejects
                // it.
                writer.WriteValue(castedRenderer.GetTypeString());
                writer.WritePropertyName("Link");
                writer.WriteValue(ExternalHistoryStorage.Instance.Save(() =>
                {
                    var dataPathBytes = Encoding.Unicode.GetBytes(value.DataPath ?? string.Empty);
                    var saveList = new List<byte>(4 + dataPathBytes.Length);
                    saveList.AddRange(BitConverter.GetBytes(dataPathBytes.Length));
                    saveList.AddRange(dataPathBytes);

                    castedRenderer.SerializeToBinary(saveList);
                    return saveList.ToArray();
                }));
                break;
            }

            default:
                throw new ArgumentException(nameof(value));
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Expects the reader on the object's start token and walks the tokens by hand: the Type value,
    /// then either a Link property naming a stored blob or an inline text property, then any
    /// further properties. A reader left on a different token shifts every later read. Returns null
    /// when Type is missing or empty, and throws on an unknown type name or a non-null
    /// existingValue.
    /// </summary>
    public override RendererBase? ReadJson(JsonReader reader, Type _, RendererBase? existingValue, bool hasExistingValue, JsonSerializer _2)
    {
        if (existingValue != null)
            throw new ArgumentException(nameof(existingValue));

        // Moves onto the first property name; ReadAsString then reads its value. The name itself
        // is not checked, so the first property is always taken as the type.
        reader.Read();
        var typeProperty = reader.ReadAsString() ?? string.Empty;
        if (string.IsNullOrEmpty(typeProperty))
            return null;

        // Linear scan, so the type name can be compared ignoring case.
        foreach (var gen in Generators)
        {
            if (!string.Equals(typeProperty, gen.Key, StringComparison.OrdinalIgnoreCase))
                continue;

            // Moves onto the second property's name, which picks the binary or the text branch.
            reader.Read();
            IJSONRenderer? renderer;
            if (string.Equals(reader.Value?.ToString(), "Link", StringComparison.OrdinalIgnoreCase))
            {
                var filename = reader.ReadAsString() ?? string.Empty;

                // Steps past the Link value so the reader ends on the object's end token.
                reader.Read();

                var save = ExternalHistoryStorage.Instance.Load(filename);
                // The blob starts with the int32 byte length of the data path, e.g. 6 for a
                // three-character path, so the renderer's own data begins at offset 4 + 6 = 10.
                var saveIndex = BitConverter.ToInt32(save, 0);
                var saveOffset = sizeof(int);
                var dataPathBytes = new byte[saveIndex];
                for (var i = 0; i < saveIndex; i++)
                    dataPathBytes[i] = save[saveOffset++];
                var dataPath = Encoding.Unicode.GetString(dataPathBytes);
                // The renderer is created with its data path already set, before
                // DeserializeFromBinary reads the rest of the blob.
                renderer = gen.Value(dataPath);
                renderer!.DeserializeFromBinary(save, saveOffset);
            }
            else
            {
                // Any second property name other than Link is read as inline text data; the
                // property after it holds the data path, read by GetDataPath, which also steps
                // onto the end token.
                var save = reader.ReadAsString() ?? string.Empty;
                var dataPath = GetDataPath(reader);
                renderer = gen.Value(dataPath);
                renderer!.DeserializeFromText(save);
            }
            // A renderer that is not a RendererBase yields null here; every RendererBase gets
            // FillBuffers before it is returned.
            var result = renderer as RendererBase;
            if (renderer is not RendererBase casted)
                return result;
            
            casted.FillBuffers();
            return result;
        }

        // Reached only when no Generators key matched; any name other than CorelessMeshRenderer is
        // rejected.
        if (!string.Equals(typeProperty, nameof(CorelessMeshRenderer), StringComparison.OrdinalIgnoreCase))
            throw new Exception("Wrong renderer format.");

        {
            reader.Read();

            // In the text form this stays false when there are no vertices, because it is only set
            // inside the per-vertex callback.
            var shortSerialization = false;
            Vertex[] extVertices;
            int[] extIndices;
            CorelessMeshRenderer.VertexAttribute[]? extAttachedAttributes = null;
            CorelessMeshRenderer.VertexAttribute[]? extAttachedRegions = null;
            string? extDataPath = null;
            if (string.Equals(reader.Value?.ToString(), "Link", StringComparison.OrdinalIgnoreCase))
            {
                var filename = reader.ReadAsString() ?? string.Empty;

                reader.Read();

                var save = ExternalHistoryStorage.Instance.Load(filename);
                var saveIndex = 0;

                // Skips the leading byte that WriteJson writes as 1; the next byte is the
                // short-serialization flag, true only when it equals 1.
                saveIndex++;
                shortSerialization = save[saveIndex++] == 1;

                var lenVertices = BitConverter.ToInt32(save, saveIndex);
                saveIndex += sizeof(int);

                extVertices = new Vertex[lenVertices];
                // Vertex.Deserialize takes saveIndex by ref, and the reads below depend on it
                // leaving saveIndex just past the vertex it read.
                for (var i = 0; i < lenVertices; i++)
                    extVertices[i] = Vertex.Deserialize(save, shortSerialization, ref saveIndex);

                var lenIndices = BitConverter.ToInt32(save, saveIndex);
                saveIndex += sizeof(int);

                extIndices = new int[lenIndices];
                for (var i = 0; i < lenIndices; i++)
                {
                    extIndices[i] = BitConverter.ToInt32(save, saveIndex);
                    saveIndex += sizeof(int);
                }

                var lenAttributes = BitConverter.ToInt32(save, saveIndex);
                saveIndex += sizeof(int);

                // Triples are read in the From, To, Attribute order WriteJson wrote them; regions
                // below use the same layout and type.
                extAttachedAttributes = new CorelessMeshRenderer.VertexAttribute[lenAttributes];
                for (var i = 0; i < lenAttributes; i++)
                {
                    var from = BitConverter.ToInt32(save, saveIndex);
                    saveIndex += sizeof(int);
                    var to = BitConverter.ToInt32(save, saveIndex);
                    saveIndex += sizeof(int);
                    var attribute = BitConverter.ToInt32(save, saveIndex);
                    saveIndex += sizeof(int);

                    extAttachedAttributes[i] = new CorelessMeshRenderer.VertexAttribute(from, to, attribute);
                }

                var lenRegions = BitConverter.ToInt32(save, saveIndex);
                saveIndex += sizeof(int);

                extAttachedRegions = new CorelessMeshRenderer.VertexAttribute[lenRegions];
                for (var i = 0; i < lenRegions; i++)
                {
                    var from = BitConverter.ToInt32(save, saveIndex);
                    saveIndex += sizeof(int);
                    var to = BitConverter.ToInt32(save, saveIndex);
                    saveIndex += sizeof(int);
                    var region = BitConverter.ToInt32(save, saveIndex);
                    saveIndex += sizeof(int);

                    extAttachedRegions[i] = new CorelessMeshRenderer.VertexAttribute(from, to, region);
                }

                // Last section: a byte-length-prefixed UTF-16 data path, so a path stored with
                // length 0 comes back as an empty string rather than null.
                var lenDataPath = BitConverter.ToInt32(save, saveIndex);
                saveIndex += sizeof(int);

                var dataPathBytes = new byte[lenDataPath];
                for (var i = 0; i < lenDataPath; i++)
                    dataPathBytes[i] = save[saveIndex++];
                extDataPath = Encoding.Unicode.GetString(dataPathBytes);
            }
            else
            {
                // Text form: the second property's value is a comma-separated vertex list;
                // Vertex.Deserialize reports for each vertex whether it used the short form, and
                // the last vertex's answer is kept.
                var save = reader.ReadAsString() ?? string.Empty;
                var extVerticesList = new List<Vertex>();
                save.SplitSpan(Separator, subSpan =>
                {
                    shortSerialization = Vertex.Deserialize(subSpan, out var vertex);
                    extVerticesList.Add(vertex);
                });
                extVertices = extVerticesList.ToArray();

                // Moves onto the third property, whose value is the comma-separated index list;
                // its name is not checked.
                reader.Read();

                save = reader.ReadAsString() ?? string.Empty;
                var extIndicesList = new List<int>();
                // An entry that AsInt cannot turn into a number is stored as 0 rather than
                // skipped, so the positions of later indices are kept.
                save.SplitSpan(Separator, subSpan => extIndicesList.Add(subSpan.AsInt() ?? default));
                extIndices = extIndicesList.ToArray();

                // Reads up to three optional properties, Attributes, Regions and DataPath, in any
                // order and case; other names are ignored but still count toward the three. It
                // stops early at the end token or end of input, and after the third property reads
                // one more token to step onto the end token.
                for (var i = 0;; i++)
                {
                    if (!reader.Read() || reader.TokenType == JsonToken.EndObject)
                        break;

                    var key = reader.Value?.ToString();
                    var value = reader.ReadAsString() ?? string.Empty;

                    if (string.Equals(key, "Attributes", StringComparison.OrdinalIgnoreCase))
                    {
                        var list = new List<int>();
                        value.SplitSpan(Separator, span => list.Add(span.AsInt() ?? default));

                        // Values are grouped into From, To, value triples and one or two leftover
                        // values are dropped, so 7 numbers give 2 entries, and "0,5,2,6,9,3" gives
                        // (0,5,2) and (6,9,3).
                        extAttachedAttributes = new CorelessMeshRenderer.VertexAttribute[list.Count / 3];
                        for (var j = 0; j + 2 < list.Count; j += 3)
                            extAttachedAttributes[j / 3] = new CorelessMeshRenderer.VertexAttribute(list[j], list[j + 1], list[j + 2]);
                    }
                    else if (string.Equals(key, "Regions", StringComparison.OrdinalIgnoreCase))
                    {
                        var list = new List<int>();
                        value.SplitSpan(Separator, span => list.Add(span.AsInt() ?? default));

                        extAttachedRegions = new CorelessMeshRenderer.VertexAttribute[list.Count / 3];
                        for (var j = 0; j + 2 < list.Count; j += 3)
                            extAttachedRegions[j / 3] = new CorelessMeshRenderer.VertexAttribute(list[j], list[j + 1], list[j + 2]);
                    }
                    else if (string.Equals(key, "DataPath", StringComparison.OrdinalIgnoreCase))
                    {
                        extDataPath = value;
                    }

                    if (i == 2)
                    {
                        reader.Read();
                        break;
                    }
                }
            }

            // A property that was absent leaves its array or path null, and that null is passed on
            // as is.
            var r = new CorelessMeshRenderer(D3DApp.MainInstance)
            {
                ExtVertices = extVertices,
                ExtIndices = extIndices,
                BaseMaterial = new PerMaterial { DiffuseFront = Color3s.White },
                DataPath = extDataPath,
                ShortSerialization = shortSerialization,
            };
            r.SetAttachedAttributes(extAttachedAttributes);
            r.SetAttachedRegions(extAttachedRegions);

            // Like the Generators entries this gets a white base material; FillBuffers runs only
            // after the vertices, indices and attached data are all set.
            r.FillBuffers();
            return r;
        }
    }

    /// <summary>
    /// Reads the property after the inline data: one Read onto its name, ReadAsString for its
    /// value, then one more Read to step past it. Returns null if the reader has no further token.
    /// </summary>
    private static string? GetDataPath(JsonReader reader)
    {
        string? dataPath = null;
        if (reader.Read())
            dataPath = reader.ReadAsString();
        reader.Read();
        return dataPath;
    }
}
