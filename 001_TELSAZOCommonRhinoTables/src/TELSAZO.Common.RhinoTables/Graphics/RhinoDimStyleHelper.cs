/*
 * Makes sure a dimension style from a template archive is present in a document and returns that
 * style's id in the document. An empty id, or an id absent from the template, yields the
 * document's current style id, or Guid.Empty when there is no current style. A style with the same
 * id or name already in the document is reused. Otherwise a new style with the template's name is
 * added, and only its text height and font are copied.
 */
using Rhino.DocObjects;
using Rhino.FileIO;

namespace TELSAZO.Common.RhinoTables.Graphics;

public static class RhinoDimStyleHelper
{
    public static Guid EnsureFromTemplate(Rhino.RhinoDoc doc, File3dm templateFile, Guid templateStyleId)
    {
        if (doc == null) throw new ArgumentNullException(nameof(doc));
        if (templateFile == null) throw new ArgumentNullException(nameof(templateFile));

        if (templateStyleId == Guid.Empty)
        {
            return DefaultStyleId(doc);
        }

        if (doc.DimStyles.FindId(templateStyleId) != null)
        {
            return templateStyleId;
        }

        var found = FindStyleById(templateFile, templateStyleId);
        if (found == null)
        {
            return DefaultStyleId(doc);
        }

        var byName = doc.DimStyles.FindName(found.Name);
        if (byName != null)
        {
            return byName.Id;
        }

        // A negative index means the add failed, so the current style is returned instead.
        var index = doc.DimStyles.Add(found.Name);
        if (index < 0)
        {
            return DefaultStyleId(doc);
        }

        var style = doc.DimStyles[index];
        style.TextHeight = found.TextHeight;
        style.Font = found.Font;
        doc.DimStyles.Modify(style, index, quiet: true);

        // The id is read back from the table after Modify, so the caller gets the document's id
        // for the new style.
        return doc.DimStyles[index].Id;
    }

    private static Guid DefaultStyleId(Rhino.RhinoDoc doc) =>
        doc.DimStyles.Current?.Id ?? Guid.Empty;

    private static DimensionStyle? FindStyleById(File3dm file, Guid id)
    {
        foreach (var style in file.AllDimStyles)
        {
            if (style.Id == id)
            {
                return style;
            }
        }

        return null;
    }
}
