// Plain stand-in for Rhino's document objects and blocks (Rhino.DocObjects), read from the document's File3dm.
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino.DocObjects;

public class RhinoObject
{
    private readonly File3dmObject _object;
    internal RhinoObject(File3dmObject obj) => _object = obj;

    internal static RhinoObject From(File3dmObject obj)
        => obj.Geometry is InstanceReferenceGeometry ? new InstanceObject(obj) : new RhinoObject(obj);

    public GeometryBase Geometry => _object.Geometry;
    public ObjectAttributes Attributes => _object.Attributes;
}

/// <summary>A block instance.</summary>
public sealed class InstanceObject : RhinoObject
{
    internal InstanceObject(File3dmObject obj) : base(obj) { }
}

/// <summary>A block definition of the document.</summary>
public sealed class InstanceDefinition
{
    private readonly RhinoDoc _doc;
    private readonly InstanceDefinitionGeometry _definition;

    internal InstanceDefinition(RhinoDoc doc, InstanceDefinitionGeometry definition)
    {
        _doc = doc;
        _definition = definition;
    }

    public string Name => _definition.Name;
    public Guid Id => _definition.Id;

    /// <summary>The objects that make up the block.</summary>
    public RhinoObject[] GetObjects()
    {
        var ids = new HashSet<Guid>(_definition.GetObjectIds());
        return _doc.Archive.Objects.Where(o => ids.Contains(o.Id)).Select(RhinoObject.From).ToArray();
    }
}
