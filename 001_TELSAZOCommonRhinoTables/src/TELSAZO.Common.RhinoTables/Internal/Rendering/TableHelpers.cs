/*
 * Lazily rewrites a row sequence before rendering: image cells become empty text cells when no
 * image resolver is given, and text cells can be forced to upper case. Because it is an iterator,
 * nothing runs until the result is enumerated, and a null input yields an empty sequence.
 */
using System;
using System.Collections.Generic;

namespace TELSAZO.Common.RhinoTables.Internal.Rendering;

internal static class TableHelpers
{
    public static IEnumerable<TableRow> SanitizeRowsForImages(IEnumerable<TableRow> rows, IImageAssetResolver resolver, bool forceUpperCase = false)
    {
        if (rows == null) 
            yield break;

        foreach (var row in rows)
        {
            // Null rows pass through as null, and rows without cells pass through as the same
            // instance.
            if (row == null)
            { 
                yield return null; 
                continue; 
            }

            if(row.Cells == null || row.Cells.Count == 0)
            { 
                yield return row; 
                continue; 
            }

			// Any other row is copied into a new TableRow with a fresh cell list, so the caller's
			// row keeps its original cells.
			var newRow = new TableRow
			{
				Type = row.Type,
                TextRole = row.TextRole,
				SpanAllColumns = row.SpanAllColumns,
				Cells = new List<TableCell>(),
			};

			foreach (var cell in row.Cells)
			{
				// Image cell and no resolver to process images, render empty text instead
				if (cell is ImageCell imageCell && resolver == null)
				{
                    // Only the alignment carries over to the placeholder; padding, column and
                    // parent row stay at their TextCell defaults.
                    newRow.Cells.Add(new TextCell
                    {
                        Text = string.Empty,
                        VerticalAlignment = imageCell.VerticalAlignment,
                        HorizontalAlignment = imageCell.HorizontalAlignment
                    });
                    continue;
				}

                // Also upper-case the table text cells
                if (cell is TextCell textCell && forceUpperCase == true)
                {
                    // The copy points ParentRow at the new row, and a null Text stays null.
                    newRow.Cells.Add(new TextCell
                    {
                        Text = textCell.Text?.ToUpperInvariant(),
                        AllowWrap = textCell.AllowWrap,
                        TextRole = textCell.TextRole,
                        AuthoredTextHeight = textCell.AuthoredTextHeight,
                        WrapWidth = textCell.WrapWidth,
                        MaxLines = textCell.MaxLines,
                        HorizontalAlignment = textCell.HorizontalAlignment,
                        VerticalAlignment = textCell.VerticalAlignment,
                        Padding = textCell.Padding,
                        Column = textCell.Column,
                        ParentRow = newRow
                    });
                    continue;
                }

				// Any other cell is shared by reference with the source row and keeps its old
				// ParentRow.
				newRow.Cells.Add(cell);
			}

			yield return newRow;
		}
	}
}
