/*
 * Runs the three stages in the order they require: build a layout from the spec, rows and context,
 * compute its sizes and positions, then render it to geometry.
 */
namespace TELSAZO.Common.RhinoTables.Internal.Rendering;

using System;
using System.Collections.Generic;

internal static class RhinoTableRenderer
{
    public static RhinoTableRenderResult Render(RhinoTableBuild build)
    {
        if (build == null)
        {
            throw new ArgumentNullException(nameof(build));
        }

        return Render(build.Spec, build.Rows, build.Context);
    }

    public static RhinoTableRenderResult Render(RhinoTableSpec spec, IEnumerable<TableRow> rows, RhinoTableRuntimeContext context)
    {
        if (spec == null)
            throw new ArgumentNullException(nameof(spec));

        if (rows == null)
            throw new ArgumentNullException(nameof(rows));

        if (context == null)
            throw new ArgumentNullException(nameof(context));

        // Render throws unless ComputeLayout has run, so this order cannot change; Build also pads
        // or trims each row's cells to match the visible columns before compute reads them.
        var layout = RhinoTableLayoutFactory.Build(spec, rows, context);
        RhinoTableLayoutCompute.ComputeLayout(layout);
        return RhinoTableLayoutRenderer.Render(layout);
    }
}
