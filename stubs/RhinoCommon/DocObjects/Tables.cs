// Plain stand-in for Rhino's document tables (Rhino.DocObjects.Tables), kept in a Rhino3dm File3dm.
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables;

public sealed class LayerTable
{
    private readonly File3dm _archive;
    internal LayerTable(File3dm archive) => _archive = archive;

    public int Count => _archive.AllLayers.Count;
    public Layer this[int index] => _archive.AllLayers.FindIndex(index);
    /// <summary>The first layer, "Default", is the current one.</summary>
    public int CurrentLayerIndex => 0;

    /// <summary>
    /// Any layer is appended here without checks, unlike Rhino, which returns -1 when the layer
    /// name is invalid or already in use.
    /// </summary>
    public int Add(Layer layer)
    {
        _archive.AllLayers.Add(layer);
        return Count - 1;
    }

    public Layer? FindIndex(int index) => index >= 0 && index < Count ? this[index] : null;

    public Layer? FindId(Guid id) => _archive.AllLayers.FirstOrDefault(l => l.Id == id);

    public int FindByFullPath(string layerPath, int notFoundReturnValue)
        => _archive.AllLayers.FirstOrDefault(l => string.Equals(l.FullPath, layerPath, StringComparison.OrdinalIgnoreCase))?.Index
           ?? notFoundReturnValue;

    /// <summary>Layers read from the table are the table's own: changes to them are already in place.</summary>
    public bool Modify(Layer newSettings, int layerIndex, bool quiet) => layerIndex >= 0 && layerIndex < Count;
}

public sealed class HatchPatternTable
{
    private readonly File3dm _archive;
    internal HatchPatternTable(File3dm archive) => _archive = archive;

    public int Count => _archive.AllHatchPatterns.Count;
    public HatchPattern this[int index] => _archive.AllHatchPatterns.FindIndex(index);

    /// <summary>Adds a copy of <paramref name="pattern"/> (it may belong to another file).</summary>
    public int Add(HatchPattern pattern)
    {
        // Duplicate pattern names are accepted here, unlike Rhino, which returns -1 when the name
        // is already in use.
        _archive.AllHatchPatterns.Add(new HatchPattern(pattern));
        return Count - 1;
    }

    public HatchPattern? FindIndex(int index) => index >= 0 && index < Count ? this[index] : null;
    public HatchPattern? FindId(Guid id) => _archive.AllHatchPatterns.FirstOrDefault(p => p.Id == id);
    public HatchPattern? FindName(string name)
        => _archive.AllHatchPatterns.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
}

public sealed class DimStyleTable
{
    private readonly File3dm _archive;
    internal DimStyleTable(File3dm archive) => _archive = archive;

    public int Count => _archive.AllDimStyles.Count;
    public DimensionStyle this[int index] => _archive.AllDimStyles.FindIndex(index);
    /// <summary>
    /// The current style is always the first one here, unlike Rhino, where SetCurrent can make
    /// another style current.
    /// </summary>
    public DimensionStyle? Current => Count > 0 ? this[0] : null;

    public int Add(string name)
    {
        if (FindName(name) != null) return -1;
        _archive.AllDimStyles.Add(new DimensionStyle { Name = name });
        return Count - 1;
    }

    public DimensionStyle? FindId(Guid id) => _archive.AllDimStyles.FirstOrDefault(s => s.Id == id);
    public DimensionStyle? FindName(string name)
        => _archive.AllDimStyles.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Styles read from the table are the table's own: changes to them are already in place.</summary>
    public bool Modify(DimensionStyle newSettings, int index, bool quiet) => index >= 0 && index < Count;
}

public sealed class LinetypeTable
{
    private const string ContinuousName = "Continuous";
    private readonly File3dm _archive;
    internal LinetypeTable(File3dm archive) => _archive = archive;

    public int Count => _archive.AllLinetypes.Count;

    /// <summary>Adds a copy of <paramref name="linetype"/> (it may belong to another file).</summary>
    public int Add(Linetype linetype)
    {
        _archive.AllLinetypes.Add(new Linetype(linetype));
        return Count - 1;
    }

    public Linetype? FindIndex(int index) => index >= 0 && index < Count ? _archive.AllLinetypes.FindIndex(index) : null;

    /// <summary>Finds a linetype by name; "Continuous" is Rhino's built-in linetype, index -1.</summary>
    public Linetype? FindName(string name)
        => _archive.AllLinetypes.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase))
           ?? (string.Equals(name, ContinuousName, StringComparison.OrdinalIgnoreCase)
               ? new Linetype { Name = ContinuousName, LinetypeIndex = -1 }
               : null);
}

public sealed class MaterialTable
{
    private readonly File3dm _archive;
    internal MaterialTable(File3dm archive) => _archive = archive;

    public int Count => _archive.AllMaterials.Count;
    public Material this[int index] => _archive.AllMaterials.FindIndex(index);

    public int Add(Material material) => _archive.AllMaterials.AddMaterial(material);

    public int Find(string materialName, bool ignoreDeletedMaterials)
    {
        for (int i = 0; i < Count; i++)
        {
            var material = this[i];
            if ((!ignoreDeletedMaterials || !material.IsDeleted) && string.Equals(material.Name, materialName, StringComparison.OrdinalIgnoreCase))
                return i;
        }
        return -1;
    }

    /// <summary>Materials read from the table are the table's own: changes to them are already in place.</summary>
    public bool Modify(Material newSettings, int materialIndex, bool quiet) => materialIndex >= 0 && materialIndex < Count;
}

public sealed class InstanceDefinitionTable
{
    private readonly RhinoDoc _doc;
    internal InstanceDefinitionTable(RhinoDoc doc) => _doc = doc;

    public InstanceDefinition this[int index] => new(_doc, _doc.Archive.InstanceDefinitions[index]);

    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        => _doc.Archive.AllInstanceDefinitions.Add(name, description, basePoint, geometry, attributes);

    public InstanceDefinition? Find(Guid instanceId, bool ignoreDeletedInstanceDefinitions)
    {
        // The ignoreDeletedInstanceDefinitions argument is ignored here, while Rhino leaves
        // deleted definitions out of the search when it is true.
        var found = _doc.Archive.AllInstanceDefinitions.FirstOrDefault(d => d.Id == instanceId);
        return found is null ? null : new InstanceDefinition(_doc, found);
    }
}

public sealed class ObjectTable
{
    private readonly RhinoDoc _doc;
    internal ObjectTable(RhinoDoc doc) => _doc = doc;

    /// <summary>
    /// Adds a picture frame: a planar Brep of <paramref name="width"/> by <paramref name="height"/> on
    /// <paramref name="plane"/> from its origin, with a material of its own whose bitmap texture is the image file.
    /// </summary>
    public Guid AddPictureFrame(Plane plane, string texturePath, bool asMesh, double width, double height, bool selfIllumination, bool embedBitmap)
    {
        if (!File.Exists(texturePath) || width <= 0 || height <= 0)
            return Guid.Empty;
        // The asMesh argument is ignored and a Brep is always added here, unlike Rhino, which adds
        // a mesh when asMesh is true.
        var outline = new Rectangle3d(plane, new Interval(0, width), new Interval(0, height)).ToNurbsCurve();
        var brep = Brep.CreateTrimmedPlane(plane, outline);
        if (brep is null)
            return Guid.Empty;

        var material = new Material { Name = Path.GetFileNameWithoutExtension(texturePath), DisableLighting = selfIllumination };
        material.SetBitmapTexture(texturePath);
        if (embedBitmap)
            _doc.Archive.EmbeddedFiles.Add(texturePath);
        var attributes = _doc.CreateDefaultAttributes();
        attributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;
        attributes.MaterialIndex = _doc.Materials.Add(material);
        return _doc.Archive.Objects.AddBrep(brep, attributes);
    }

    public RhinoObject? FindId(Guid id)
    {
        var found = _doc.Archive.Objects.FirstOrDefault(o => o.Id == id);
        return found is null ? null : RhinoObject.From(found);
    }

    public bool Delete(Guid objectId, bool quiet) => _doc.Archive.Objects.Delete(objectId);
}
