using TELSAZO.Common.RhinoTables.Graphics;

namespace TELSAZO.Common.RhinoTables;

/// <summary>Supplies the bytes of the image that an <see cref="ImageRef"/> names; handed in by the caller.</summary>
public interface IImageAssetResolver
{
    ImageAssetPayload? GetImage(ImageRef imageRef);
}

/// <summary>The folder where rendered assets (picture-frame images) are written; handed in by the caller.</summary>
public interface IRhinoTableAssetWorkspace
{
    string RootFolder { get; }

    /// <summary>Full path of <paramref name="relativePath"/> under <see cref="RootFolder"/>.</summary>
    string GetPath(string relativePath);
}

/// <summary>Builds the object attributes of each graphic role.</summary>
public interface IRhinoTableAttributesResolver
{
    ObjectAttributes Create(RhinoTableGraphicRole role);

    ObjectAttributes Create(RhinoTableGraphicRole role, Guid? overrideLayerId);

    ObjectAttributes Create(
        RhinoTableGraphicRole role,
        Guid? sourceDimensionStyleId,
        TableCell? tableCell,
        RhinoTableRuntimeContext? runtimeContext);
}

/// <summary>Adjusts the attributes of a role after the resolver's defaults; handed in by the caller.</summary>
public interface IRhinoTableAttributesOverrideProvider
{
    bool TryOverride(RhinoTableGraphicRole role, TableCell? cell, RhinoTableRuntimeContext? context, ObjectAttributes attributes);
}
