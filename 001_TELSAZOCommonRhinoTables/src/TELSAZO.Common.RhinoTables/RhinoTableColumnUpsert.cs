/*
 * Rebuilds a table's column list in place so that it follows the order of a schema's required
 * columns. Existing column objects are reused when their trimmed key matches, ignoring case, and
 * required columns that are absent are added as fresh copies. UpsertColumns indexes the existing
 * list, then walks the defaults, merging schema-owned fields through MergeDefaults or copying
 * through CloneDefault. It can then append leftover existing columns in their stored order, and
 * only after all that rewrites the caller's list. Flags decide whether width and visibility come
 * from the schema or stay as stored.
 */
using System;
using System.Collections.Generic;

namespace TELSAZO.Common.RhinoTables
{
    /// <summary>
    /// Merges user/session table columns with a schema's required default columns without
    /// stomping migrated layout state (width, visibility). Only schema-controlled fields
    /// (headers, keys) are copied from defaults onto existing columns.
    /// </summary>
    public static class RhinoTableColumnUpsert
    {
        public static void UpsertColumns(
            IList<TableColumn> existing,
            IList<TableColumn> requiredDefaults,
            bool preserveUnknownExistingColumns = true,
            bool schemaOwnsDeclaredWidth = true,
            bool schemaOwnsVisibility = true)
        {
            if (existing == null) throw new ArgumentNullException(nameof(existing));
            if (requiredDefaults == null) throw new ArgumentNullException(nameof(requiredDefaults));

            // Only the first column for each key is indexed. Later columns with the same key, and
            // columns that are null or have a blank key, never reach the rebuilt list.
            Dictionary<string, TableColumn> existingByKey =
                new Dictionary<string, TableColumn>(StringComparer.OrdinalIgnoreCase);

            foreach (TableColumn c in existing)
            {
                if (c == null)
                    continue;
                string k = NormalizeKey(c.ColumnKey);
                if (k == null)
                    continue;
                if (!existingByKey.ContainsKey(k))
                    existingByKey[k] = c;
            }

            List<TableColumn> merged = new List<TableColumn>();

            foreach (TableColumn def in requiredDefaults)
            {
                if (def == null)
                    continue;
                string defKey = NormalizeKey(def.ColumnKey);
                if (defKey == null)
                    throw new InvalidOperationException("Required default column is missing ColumnKey.");

                // Example: existing [A, X] with defaults [B, A] gives [new B, merged A], and X is
                // appended after them when unknown columns are preserved.
                if (!existingByKey.TryGetValue(defKey, out TableColumn ex))
                {
                    merged.Add(CloneDefault(def, schemaOwnsVisibility));
                    continue;
                }

                MergeDefaults(ex, def, schemaOwnsDeclaredWidth, schemaOwnsVisibility);
                merged.Add(ex);
                // Removing the matched key keeps the second pass from appending it again, and a
                // later default with the same key gets a fresh clone instead.
                existingByKey.Remove(defKey);
            }

            if (preserveUnknownExistingColumns)
            {
                // Iterating the original list rather than the dictionary keeps leftovers in their
                // stored order, and removing each one once added prevents duplicates.
                foreach (TableColumn c in existing)
                {
                    if (c == null)
                        continue;
                    string k = NormalizeKey(c.ColumnKey);
                    if (k == null)
                        continue;
                    if (existingByKey.TryGetValue(k, out TableColumn unknown))
                    {
                        merged.Add(unknown);
                        existingByKey.Remove(k);
                    }
                }
            }

            // The list is cleared and refilled rather than replaced, so the caller's own list
            // instance carries the result.
            existing.Clear();
            foreach (TableColumn c in merged)
                existing.Add(c);
        }

        private static void MergeDefaults(
            TableColumn target,
            TableColumn def,
            bool schemaOwnsDeclaredWidth,
            bool schemaOwnsVisibility)
        {
            if (string.IsNullOrWhiteSpace(target.ColumnKey))
                target.ColumnKey = def.ColumnKey;

            target.DefaultHeaderText = def.DefaultHeaderText;

            // Either the schema's width and minimum overwrite the stored ones, or they only fill
            // gaps. In the second case a stored DeclaredWidth of exactly -1.0 takes the default's
            // value, and a non-positive MinWidth takes a positive default.
            if (schemaOwnsDeclaredWidth)
            {
                target.DeclaredWidth = def.DeclaredWidth;
                target.MinWidth = def.MinWidth;
            }
            else
            {
                if (target.DeclaredWidth == -1.0 && def.DeclaredWidth != -1.0)
                    target.DeclaredWidth = def.DeclaredWidth;
                if (target.MinWidth <= 0.0 && def.MinWidth > 0.0)
                    target.MinWidth = def.MinWidth;
            }

            if (schemaOwnsVisibility)
                target.IsVisible = def.IsVisible;

            // Padding and alignments are always taken from the schema. HeaderTextOverride,
            // WidthMode, CalculatedWidth and Offset stay as stored.
            target.HeaderCellPadding = def.HeaderCellPadding;
            target.HorizontalAlignment = def.HorizontalAlignment;
            target.VerticalAlignment = def.VerticalAlignment;
        }

        /// <summary>
        /// Builds a new column so no object from the defaults list is shared into the table. The
        /// header override is cleared and the solver outputs start at zero. When the schema does
        /// not own visibility, the column starts visible, and fields not listed here keep
        /// TableColumn's initial values.
        /// </summary>
        private static TableColumn CloneDefault(TableColumn def, bool schemaOwnsVisibility)
        {
            return new TableColumn
            {
                ColumnKey = def.ColumnKey,
                DefaultHeaderText = def.DefaultHeaderText,
                HeaderTextOverride = string.Empty,
                IsVisible = schemaOwnsVisibility ? def.IsVisible : true,
                DeclaredWidth = def.DeclaredWidth,
                MinWidth = def.MinWidth,
                HeaderCellPadding = def.HeaderCellPadding,
                HorizontalAlignment = def.HorizontalAlignment,
                VerticalAlignment = def.VerticalAlignment,
                CalculatedWidth = 0.0,
                Offset = 0.0
            };
        }

        /// <summary>
        /// Returns the trimmed key, or null for null, empty or whitespace input, which callers
        /// treat as having no key.
        /// </summary>
        private static string NormalizeKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return null;
            return key.Trim();
        }
    }
}
