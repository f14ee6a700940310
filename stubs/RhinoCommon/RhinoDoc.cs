// Plain stand-in for Rhino.RhinoDoc (Rhino itself is a CAD host and is not rebuilt here).
// The document keeps its layers, patterns, styles, linetypes, materials, blocks and objects
// in a Rhino3dm File3dm, so that indexes, ids and Layer.FullPath are Rhino's own.
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;

namespace Rhino;

public sealed class RhinoDoc
{
    /// <summary>A new document with Rhino's defaults: a "Default" layer, a "Solid" hatch pattern and a "Default" dimension style.</summary>
    public RhinoDoc()
    {
        Archive = new File3dm();
        Layers = new LayerTable(Archive);
        HatchPatterns = new HatchPatternTable(Archive);
        DimStyles = new DimStyleTable(Archive);
        Linetypes = new LinetypeTable(Archive);
        Materials = new MaterialTable(Archive);
        InstanceDefinitions = new InstanceDefinitionTable(this);
        Objects = new ObjectTable(this);
        Layers.Add(new Layer { Name = "Default" });
        HatchPatterns.Add(new HatchPattern { Name = "Solid", FillType = HatchPatternFillType.Solid });
        DimStyles.Add("Default");
    }

    /// <summary>The File3dm that holds the document's tables.</summary>
    internal File3dm Archive { get; }

    public UnitSystem ModelUnitSystem
    {
        get => Archive.Settings.ModelUnitSystem;
        set => Archive.Settings.ModelUnitSystem = value;
    }

    public double ModelAbsoluteTolerance
    {
        get => Archive.Settings.ModelAbsoluteTolerance;
        set => Archive.Settings.ModelAbsoluteTolerance = value;
    }

    public LayerTable Layers { get; }
    public HatchPatternTable HatchPatterns { get; }
    public DimStyleTable DimStyles { get; }
    public LinetypeTable Linetypes { get; }
    public MaterialTable Materials { get; }
    public InstanceDefinitionTable InstanceDefinitions { get; }
    public ObjectTable Objects { get; }

    /// <summary>Attributes for a new object: on the current layer.</summary>
    public ObjectAttributes CreateDefaultAttributes() => new() { LayerIndex = Layers.CurrentLayerIndex };
}
