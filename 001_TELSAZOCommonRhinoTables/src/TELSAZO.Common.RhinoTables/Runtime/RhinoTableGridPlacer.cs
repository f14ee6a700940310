using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace TELSAZO.Common.RhinoTables.Runtime
{
    /// <summary>
    /// Lays out multiple <see cref="RhinoTableRenderResult"/> blocks along
    /// a base plane using a left-to-right, top-to-bottom wrapping grid.
    ///
    /// Usage pattern:
    ///     var placer = new RhinoTableGridPlacer(basePlane) { Columns = 3 };
    ///     foreach (var item in items)          // items may be dynamically added
    ///         placer.Place(RhinoTableRenderer.Render(builder.Build(item), context));
    /// </summary>
    public sealed class RhinoTableGridPlacer
    {
        private readonly Plane _basePlane;

        // Flow cursor (in paper-space: +X = right, +Y = down from baseline)
        private int _currentColumn;
        private double _cursorX;
        private double _cursorY;
        private double _rowMaxBodyDown;

        public int Columns
        {
            get; set;
        } = 1;

        public double ColumnGutter
        {
            get; set;
        } = 5.0;

        public double RowGutter
        {
            get; set;
        } = 5.0;

        public RhinoTableGridPlacer(Plane basePlane)
        {
            _basePlane = basePlane;
        }

        /// <summary>
        /// Returns the world plane where the next table card's geometry
        /// should be generated (so the caller can pass matching context).
        /// </summary>
        public Plane NextCardOrigin()
        {
            // The cursor's Y grows downward, so it moves along -YAxis. With cursorY = 20 the
            // origin lies 20 units below the base origin.
            var worldOffset = _basePlane.XAxis * _cursorX + -_basePlane.YAxis * _cursorY;
            return new Plane(
                _basePlane.Origin + worldOffset,
                _basePlane.XAxis,
                _basePlane.YAxis);
        }

        /// <summary>
        /// Absorbs a rendered block into the accumulating geometry list and
        /// advances the flow cursor. Call <see cref="FlushRow"/> after the
        /// last result to close any partial row before reading totals.
        /// </summary>
        public void Place(RhinoTableRenderResult result)
        {
            // Geometry and Attributes are added in pairs, so the two lists stay index-aligned. A
            // null geometry is skipped along with its attributes.
            if (result == null) throw new ArgumentNullException(nameof(result));

            // 2. Absorb geometry
            for (int i = 0; i < result.Geometry.Count; i++)
            {
                if (result.Geometry[i] != null)
                {
                    _geometry.Add(result.Geometry[i]);
                    _attributes.Add(result.Attributes[i]);
                }
            }

            // With invalid bounds the geometry is still kept, but the cursor does not move and the
            // block does not count toward the column total.
            if (!result.Bounds.IsValid)
                return;

            // 3. Advance cursor
            double blockWidth = result.Bounds.Max.X - result.Bounds.Min.X;
            var originWorld = _basePlane.Origin
                              + _basePlane.XAxis * _cursorX
                              + (-_basePlane.YAxis) * _cursorY;

            var offFromOrigin = new Vector3d(
                originWorld.X - result.Bounds.Min.X,
                originWorld.Y - result.Bounds.Min.Y,
                originWorld.Z - result.Bounds.Min.Z);

            // Projects the vector from the block's minimum corner to the cursor origin onto the
            // plane's Y axis. For a world-aligned plane with the origin at Y=0 and Min.Y=-30, this
            // is 30. Negative values are clamped, so a block lying wholly above the cursor adds no
            // row height.
            double rawBodyDown = offFromOrigin.X * _basePlane.YAxis.X
                               + offFromOrigin.Y * _basePlane.YAxis.Y
                               + offFromOrigin.Z * _basePlane.YAxis.Z;
            double blockBodyDown  = Math.Max(rawBodyDown, 0.0);
            _rowMaxBodyDown = Math.Max(_rowMaxBodyDown, blockBodyDown);

            _currentColumn++;
            // The row wraps after Columns blocks. With Columns of zero or less, every block starts
            // a new row.
            if (_currentColumn >= Columns)
            {
                _cursorY        += _rowMaxBodyDown + RowGutter;
                _cursorX         = 0.0;
                _currentColumn   = 0;
                _rowMaxBodyDown  = 0.0;
            }
            else
            {
                // Width comes from the world X extent of the bounds, which matches the plane's X
                // only when the plane's X axis is world X.
                _cursorX += blockWidth + ColumnGutter;
            }
        }

        /// <summary>
        /// Closes any partially-filled final row so its height is included in
        /// the baseline advance. Call once after the last <see cref="Place"/>.
        /// </summary>
        public void FlushRow()
        {
            // Does nothing when the last Place already wrapped, so repeated calls add no extra
            // RowGutter.
            if (_currentColumn > 0)
            {
                _cursorY       += _rowMaxBodyDown + RowGutter;
                _cursorX        = 0.0;
                _currentColumn  = 0;
                _rowMaxBodyDown = 0.0;
            }
        }

        public IReadOnlyList<GeometryBase>             Geometry   => _geometry;
        public IReadOnlyList<Rhino.DocObjects.ObjectAttributes>     Attributes => _attributes;

        public BoundingBox TotalBounds
        {
            get
            {
                // Recomputed on every read by unioning each geometry's box, so the cost grows with
                // the geometry count.
                if (_geometry.Count == 0) return BoundingBox.Empty;
                var bbox = BoundingBox.Empty;
                foreach (var geo in _geometry)
                    bbox.Union(geo.GetBoundingBox(false));
                return bbox;
            }
        }

        private readonly List<GeometryBase>          _geometry   = new List<GeometryBase>();
        private readonly List<Rhino.DocObjects.ObjectAttributes>  _attributes = new List<Rhino.DocObjects.ObjectAttributes>();
    }
}
