/*
 * Turns an image table cell into Rhino geometry: a picture-frame Brep textured with the cell's
 * image, plus an optional black border curve. Render fetches the image bytes through the runtime
 * context and decodes them only to read the pixel size. It fits that size into the cell's content
 * box, writes the bytes to a file, and asks the context's picture-frame builder for a Brep. It
 * then crops or trims that Brep by splitting it with a curve and keeping the best-scored piece.
 * The file cache is static, while the per-hash material cache lives on the context, so materials
 * are reused per render context and files across the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELSAZO.Common.RhinoTables.Graphics;
using Eto.Drawing;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace TELSAZO.Common.RhinoTables.Internal.Rendering.Handlers
{


	internal sealed class ImageCellHandler : ITableCellHandler
	{

		private static readonly Dictionary<(uint docSn, string hash), int> _materialCache = new();

		/// <summary>
		/// Reports the explicit Size when one is set; otherwise returns default (zero size), so the
		/// cell asks for no space of its own.
		/// </summary>
		public Size2d Measure(TableCell cell, RhinoTableLayout layout)
		{

			if (cell is ImageCell ic && ic.Size.HasValue)
				return ic.Size.Value;

			return default;
		}

		/// <summary>
		/// A lazy iterator: every precondition failure ends the sequence with no items, and only
		/// payload or decode failures leave a warning in ctx.Warnings. When the border is enabled,
		/// the image Brep is yielded first and the border curve second.
		/// </summary>
		public IEnumerable<RenderItem> Render(TableCell cell, RhinoTableLayout layout)
		{
			var ic = cell as ImageCell;
			if (ic == null) yield break;

			var ctx = layout.RuntimeContext;
			if (ctx == null) yield break;

			var doc = ctx.RhinoDoc;
			if (doc == null) yield break;

			var resolver = ctx.ImageAssetResolver;
			if (resolver == null) yield break;

			if (ic.ImageRef == null)
				yield break;

			var payload = resolver.GetImage(ic.ImageRef);
			if (payload == null || payload.Bytes == null || payload.Bytes.Length == 0)
			{
				ctx.Warnings.Add(
					$"ImageCell: missing image payload for {ic.ImageRef.OwnerType}:{ic.ImageRef.OwnerId} ({ic.ImageRef.Role})");
				yield break;
			}

			// --- Decode image size (for aspect-based Fit) ---
			int pxW;
			int pxH;

			// The bitmap is decoded only to learn the pixel width and height for aspect-ratio
			// fitting; it is disposed right after.
			byte[] bytes = payload.Bytes;

			try
			{
				using var bmp = new Eto.Drawing.Bitmap(bytes);
				pxW = bmp.Size.Width;
				pxH = bmp.Size.Height;
			}
			catch (Exception ex)
			{
				ctx.Warnings.Add(
					$"ImageCell: failed to decode image for {ic.ImageRef.OwnerType}:{ic.ImageRef.OwnerId} ({ic.ImageRef.Role}) ({ex.Message})");
				yield break;
			}

			if (pxW <= 0 || pxH <= 0)
				yield break;

			// Lengths become model lengths by multiplying by the effective scale, but points go
			// through layout.ToWorld, which does its own mapping and never reads scale.
			static double ToModelLength(double v, in TableToModel c)
				=> v * c.scale;

			static Point3d ToWorldPoint(double x, double y, in TableToModel c)
				=> c.layout.ToWorld(x, y);

			// A zero or negative effective scale falls back to 1.0 so model lengths never collapse
			// to zero or flip sign.
			var scale = layout.EffectiveScale <= 0 ? 1.0 : layout.EffectiveScale;
			var xAxis = layout.Plane.XAxis;
			// This negated axis is used only for the plane of the circular border.
			var yAxis = -layout.Plane.YAxis;

			var toModel = new TableToModel
			{
				scale = scale,
				layout = layout,
			};


			// Available box in model units
			var boxBounds = ic.ContentBounds;
			double wModel = boxBounds.X.Length;
			double hModel = boxBounds.Y.Length;

			// An explicit Size can only shrink the available box, never enlarge it past the
			// content bounds.
			if (ic.Size.HasValue)
			{
				wModel = Math.Min(wModel, ic.Size.Value.Width);
				hModel = Math.Min(hModel, ic.Size.Value.Height);
			}


			// Center the image in the box
			double cx0 = (boxBounds.X.Min + boxBounds.X.Max) * 0.5;
			double cy0 = (boxBounds.Y.Min + boxBounds.Y.Max) * 0.5;

			// The fitted size may be larger than the box under Cover; cropping back to the box
			// happens after the frame is built.
			Size2d fitted = ComputeFittedSize(wModel, hModel, pxW, pxH, ic.Fit);
			double xMin = cx0 - fitted.Width * 0.5;
			double xMax = cx0 + fitted.Width * 0.5;
			double yMin = cy0 - fitted.Height * 0.5;
			double yMax = cy0 + fitted.Height * 0.5;

			// A negative inset is treated as zero so the frame never grows past the fitted image.
			double inset = Math.Max(0.0, ic.FrameInset);

			// --- PictureFrame (with material) ---
			var hash = payload.ContentHash;
			// With no content hash, the asset id in "N" format (32 hex digits, no hyphens) becomes
			// the key for both the image file and the cloned material.
			if (string.IsNullOrWhiteSpace(hash))
				hash = payload.AssetId.ToString("N");

			string imageFile = EnsureImageFile(ctx, payload, hash);

			double x0 = xMin + inset;
			double x1 = xMax - inset;
			double y0 = yMin + inset;
			double y1 = yMax - inset;
			double wInset = x1 - x0;
			double hInset = y1 - y0;

			double pfWModel = ToModelLength(wInset, toModel);
			double pfHModel = ToModelLength(hInset, toModel);

			// If the inset eats the whole image, or leaves it no larger than the document
			// tolerance, nothing is rendered for this cell.
			if (pfWModel <= doc.ModelAbsoluteTolerance || pfHModel <= doc.ModelAbsoluteTolerance)
				yield break;

			// The frame plane's origin sits at the (x0, y1) corner of the inset image rectangle,
			// with the layout plane's axes, and the trim helpers measure width and height from
			// that origin along those axes.
			var pfPlaneOrigin = ToWorldPoint(x0, y1, toModel);
			var pfPlaneX = layout.Plane.XAxis;
			var pfPlaneY = layout.Plane.YAxis;
			var pfPlane = new Plane(pfPlaneOrigin, pfPlaneX, pfPlaneY);

			if (!ctx.PictureFrames.TryBuild(
					pfPlane,
					imageFile,
					pfWModel,
					pfHModel,
					embedBitmaps: ic.EmbedBitmaps,
					materialDescriptor: null,
					out var brep,
					out var pfAttr,
					out var warning))
			{
				ctx.Warnings.Add("ImageCell: " + warning);
				yield break;
			}

			// --- COVER: crop the PictureFrame Brep by splitting it with a box centered on the image ---
			if (ic.Fit == ImageCell.ImageFit.Cover)
			{
				// Cover only overflows in one direction; the 1e-9 slack avoids cropping when
				// floating-point error makes the fitted side equal to the box.
				bool wasCovered = fitted.Width > wModel + 1e-9 || fitted.Height > hModel + 1e-9;

				if (wasCovered && brep is Brep pfBrep)
				{
					// Same geometry PictureFrame uses for W/H: cell bounds minus inset (before Cover enlarged fitted W/H).
					double contentW = wModel - inset * 2.0;
					// Example: a 100×50 box with inset 2 crops to a 96×46 rectangle centered on
					// the image center, scaled to model units.
					double contentH = hModel - inset * 2.0;

					// ContentBounds may be asymmetric (label row etc.) while the clip plane is image-aligned;
					// intersect the framed Brep with a rectangle of size (W−2*inset) x (H−2*inset) about `cx0,cy0`.
					brep = TrimBrepToBoxRect(
						pfBrep,
						ToWorldPoint(cx0 - contentW * 0.5, cy0 - contentH * 0.5, toModel),
						ToWorldPoint(cx0 + contentW * 0.5, cy0 - contentH * 0.5, toModel),
						ToWorldPoint(cx0 + contentW * 0.5, cy0 + contentH * 0.5, toModel),
						ToWorldPoint(cx0 - contentW * 0.5, cy0 + contentH * 0.5, toModel),
						ToWorldPoint(cx0, cy0, toModel),
						ToModelLength(contentW, toModel),
						ToModelLength(contentH, toModel),
						doc.ModelAbsoluteTolerance);

					// From here on the image is the cropped box: frame shapes and the frame border follow it.
					xMin = cx0 - wModel * 0.5;
					xMax = cx0 + wModel * 0.5;
					yMin = cy0 - hModel * 0.5;
					yMax = cy0 + hModel * 0.5;
					fitted = new Size2d { Width = wModel, Height = hModel };
					pfPlane = new Plane(ToWorldPoint(cx0 - contentW * 0.5, cy0 + contentH * 0.5, toModel), pfPlaneX, pfPlaneY);
					pfWModel = ToModelLength(contentW, toModel);
					pfHModel = ToModelLength(contentH, toModel);
				}
			}

			// ----- FRAME SHAPE: trim the Brep by splitting it with a circle or rounded path -----
			if (ic.Frame == ImageCell.FrameShape.Circle && brep is Brep brepForCircle)
			{

				// Circle takes precedence: CornerRadius and NotchedCorners are ignored when the
				// frame shape is Circle.
				brep = TrimBrepToCircle(brepForCircle, pfPlane, pfWModel, pfHModel, doc.ModelAbsoluteTolerance);
			}
			else if (ic.CornerRadius > 0 && brep is Brep brepForRounded)
			{
				// The corner radius is given in layout units and is scaled like other lengths,
				// with the same 1.0 fallback.
				double radiusModel = ic.CornerRadius *
				                     (layout.EffectiveScale > 0 ? layout.EffectiveScale : 1.0);

				brep = ic.NotchedCorners
					? TrimBrepToNotchedRect(brepForRounded, pfPlane, pfWModel, pfHModel, radiusModel, doc.ModelAbsoluteTolerance)
					: TrimBrepToRoundedRect(brepForRounded, pfPlane, pfWModel, pfHModel, radiusModel, doc.ModelAbsoluteTolerance);
			}


			// The picture-frame attributes are copied and then given the image role's layer and
			// name; the material is replaced by a per-image clone so each distinct image keeps its
			// own texture.
			var attr = pfAttr.Duplicate();
			var imgRole = ctx.AttributesResolver.Create(RhinoTableGraphicRole.CellImage);
			attr.WireDensity = -1;
			attr.LayerIndex = imgRole.LayerIndex;
			attr.Name = imgRole.Name;
			attr.MaterialSource = ObjectMaterialSource.MaterialFromObject;
			attr.MaterialIndex = EnsureMaterialClonedFromPictureFrame(doc, ctx, hash, pfAttr.MaterialIndex);

			yield return new RenderItem(brep, attr, RhinoTableGraphicRole.CellImage);


			// --- Optional frame border around the image (relative to the content box) ---
			if (ic.Frame != ImageCell.FrameShape.None && ic.FrameThickness > 0)
			{


				// Build frame curve in the target plane
				Curve frameCurve;

				if (ic.Frame == ImageCell.FrameShape.Circle)
				{

					Point3d centerPt = ToWorldPoint((xMin + xMax) * 0.5, (yMin + yMax) * 0.5, toModel);
					// The border circle uses the shorter fitted side, so on a 60×40 image with
					// inset 2 its radius is 18 before scaling.
					double radiusModel = ToModelLength(0.5 * Math.Min(fitted.Width, fitted.Height) - inset, toModel);

					var framePlane = new Plane(centerPt, xAxis, yAxis);
					var circle = new Circle(framePlane, radiusModel);
					frameCurve = circle.ToNurbsCurve();
				}
				else
				{

					// The rectangular border follows the same inset rectangle as the picture
					// frame, closed by repeating the first corner.
					double x0F = xMin + inset;
					double x1F = xMax - inset;
					double y0F = yMin + inset;
					double y1F = yMax - inset;

					Point3d c0 = ToWorldPoint(x0F, y0F, toModel);
					Point3d c1 = ToWorldPoint(x1F, y0F, toModel);
					Point3d c2 = ToWorldPoint(x1F, y1F, toModel);
					Point3d c3 = ToWorldPoint(x0F, y1F, toModel);

					var pl = new Polyline(new[] { c0, c1, c2, c3, c0 });
					frameCurve = pl.ToNurbsCurve();
				}

				var frameAttr = ctx.AttributesResolver.Create(RhinoTableGraphicRole.BorderLine);
				frameAttr.ColorSource = ObjectColorSource.ColorFromObject;
				frameAttr.ObjectColor = System.Drawing.Color.Black;
				yield return new RenderItem(frameCurve, frameAttr, RhinoTableGraphicRole.BorderLine);
			}
		}

		/// <summary>
		/// Scores a split piece by how far its area is from the target. A piece not reported as
		/// containing the center gets ten times the target area added, so a piece that contains the
		/// center normally wins. Pieces whose area cannot be computed get double.MaxValue and are
		/// never picked.
		/// </summary>
		private static Func<Brep, double> DiscScore(
			Point3d center,
			double targetArea,
			double tol)
		{
			return brep =>
			{
				AreaMassProperties amp = AreaMassProperties.Compute(brep);
				if (amp == null)
					return double.MaxValue;

				double areaErr = Math.Abs(amp.Area - targetArea);
				bool containsCenter = brep.IsPointInside(center, tol, true);

				return containsCenter ? areaErr : areaErr + targetArea * 10.0;
			};
		}

		/// <summary>
		/// Crops the Brep to the given world rectangle; if splitting fails or no piece qualifies,
		/// the uncropped Brep is returned unchanged.
		/// </summary>
		private static Brep TrimBrepToBoxRect(
			Brep pfBrep,
			Point3d worldBL,
			Point3d worldBR,
			Point3d worldTR,
			Point3d worldTL,
			Point3d worldCenter,
			double wModel,
			double hModel,
			double tol)
		{
			var rectPoints = new[] { worldBL, worldBR, worldTR, worldTL, worldBL };
			var rectPolyline = new Polyline(rectPoints);
			var rectCurve = rectPolyline.ToNurbsCurve();

			double targetArea = wModel * hModel;

			Func<Brep, double> score = BoxCenterScore(worldCenter, targetArea);

			if (TryTrimBrepByCurve(pfBrep, rectCurve, tol, score, out Brep trimmed, out string warning) &&
			    trimmed != null)
			{
				return trimmed;
			}

			return pfBrep;
		}

		/// <summary>
		/// Weights the distance from the piece's bounding-box center to the expected center by
		/// 1000, so position dominates and area error only breaks near ties. A failed area
		/// computation contributes zero error instead of rejecting the piece.
		/// </summary>
		private static Func<Brep, double> BoxCenterScore(
			Point3d expectedCenter,
			double targetArea)
		{
			return brep =>
			{
				var bbox = brep.GetBoundingBox(accurate: true);
				if (!bbox.IsValid)
					return double.MaxValue;

				Point3d bc = bbox.Center;

				double centerDist = bc.DistanceTo(expectedCenter);

				AreaMassProperties amp = AreaMassProperties.Compute(brep);
				double areaErr = amp == null ? 0.0 : Math.Abs(amp.Area - targetArea);

				return centerDist * 1000.0 + areaErr;
			};
		}

		private static Brep TrimBrepToCircle(
			Brep pfBrep,
			Plane pfPlane,
			double wModel,
			double hModel,
			double tol)
		{

			// The circle is shrunk by five tolerances so it cuts strictly inside the Brep rather
			// than running along its edge. Example: 40×30 with tolerance 0.01 gives radius 14.95
			// and target area about 702.15.
			double epsModel = tol * 5.0;

			Curve innerCircle = BuildInscribedCircle(pfPlane, wModel, hModel, epsModel);

			var center = pfPlane.Origin
			             + pfPlane.XAxis * (wModel * 0.5)
			             + pfPlane.YAxis * (hModel * 0.5);

			double radius = 0.5 * Math.Min(wModel, hModel) - epsModel;
			double targetArea = Math.PI * radius * radius;

			Func<Brep, double> discScore = DiscScore(center, targetArea, tol);

			// Trim with the disc score
			if (TryTrimBrepByCurve(pfBrep, innerCircle, tol, discScore, out var trimmed, out var _)
			    && trimmed != null)
			{
				return trimmed;
			}

			return pfBrep;
		}

		private static Brep TrimBrepToRoundedRect(
			Brep pfBrep,
			Plane pfPlane,
			double wModel,
			double hModel,
			double radius,
			double tol)
		{
			// No rounding requested → leave as-is
			radius = Math.Min(radius, 0.5 * Math.Min(wModel, hModel));
			if (radius <= tol)
				return pfBrep;

			double epsModel = tol * 5.0;
			// The outline is pulled in by five tolerances on every side, and the radius shrinks by
			// the same amount, so the cut stays inside the Brep.
			radius = Math.Max(radius - epsModel, tol);
			double wInset = wModel - epsModel * 2.0;
			double hInset = hModel - epsModel * 2.0;

			var origin = pfPlane.Origin + pfPlane.XAxis * epsModel + pfPlane.YAxis * epsModel;
			var xAxis = pfPlane.XAxis;
			var yAxis = pfPlane.YAxis;

			// Corner tangent points (inset by "radius" from each corner)
			Point3d p0 = origin + xAxis * radius;
			Point3d p1 = origin + yAxis * radius;
			Point3d p2 = origin + xAxis * (wInset - radius);

			Point3d p3 = origin + xAxis * wInset + yAxis * radius;
			Point3d p4 = origin + xAxis * wInset + yAxis * (hInset - radius);

			Point3d p5 = origin + xAxis * (wInset - radius) + yAxis * hInset;
			Point3d p6 = origin + xAxis * radius + yAxis * hInset;

			Point3d p7 = origin + yAxis * (hInset - radius);
			// 0.7071 approximates 1/√2, so each s point lies on the quarter circle of radius r
			// centered r in from its corner, giving Arc a third point at the arc's middle.
			double diag = radius * 0.7071;
			Point3d s0 = origin + xAxis * (radius - diag) + yAxis * (radius - diag);
			Point3d s1 = origin + xAxis * (wInset - radius + diag) + yAxis * (radius - diag);
			Point3d s2 = origin + xAxis * (wInset - radius + diag) + yAxis * (hInset - radius + diag);
			Point3d s3 = origin + xAxis * (radius - diag) + yAxis * (hInset - radius + diag);
			// Segments run around the outline in order, each starting where the previous one ends,
			// so JoinCurves can close them into a single loop.
			var segments = new Curve[]
			{

				new ArcCurve(new Arc(p0, s0, p1)),
				new LineCurve(p1, p7),
				new ArcCurve(new Arc(p7, s3, p6)),
				new LineCurve(p6, p5),
				new ArcCurve(new Arc(p5, s2, p4)),
				new LineCurve(p4, p3),
				new ArcCurve(new Arc(p3, s1, p2)),
				new LineCurve(p2, p0)
			};

			var joined = Curve.JoinCurves(segments, tol);
			if (joined == null || joined.Length == 0 || joined[0].IsClosed == false)
			{
				// fallback: leave as-is if join failed
				return pfBrep;
			}

			// Target area is the rounded-rect area
			Point3d center =
				pfPlane.Origin +
				pfPlane.XAxis * (wModel * 0.5) +
				pfPlane.YAxis * (hModel * 0.5);

			// Rectangle area minus the four corner squares' parts outside the quarter circles.
			// Example: 40×30, r 5, tolerance 0.01 gives 39.9×29.9 − (4−π)×4.95² ≈ 1171.98.
			double targetArea =
				wInset * hInset -
				(4.0 - Math.PI) * radius * radius;

			Func<Brep, double> discScore = DiscScore(center, targetArea, tol);

			if (TryTrimBrepByCurve(pfBrep, joined[0], tol, discScore, out var trimmed, out _)
			    && trimmed != null)
			{
				return trimmed;
			}

			return pfBrep;
		}

		/// <summary>
		/// Same clamping, inset and outline layout as the rounded rectangle, but each corner arc
		/// curves inward toward the corner instead of outward.
		/// </summary>
		private static Brep TrimBrepToNotchedRect(
			Brep pfBrep,
			Plane pfPlane,
			double wModel,
			double hModel,
			double radius,
			double tol)
		{
			// No notch requested → leave as-is
			radius = Math.Min(radius, 0.5 * Math.Min(wModel, hModel));
			if (radius <= tol)
				return pfBrep;

			double epsModel = tol * 5.0;
			radius = Math.Max(radius - epsModel, tol);
			double wInset = wModel - epsModel * 2.0;
			double hInset = hModel - epsModel * 2.0;

			var origin = pfPlane.Origin + pfPlane.XAxis * epsModel + pfPlane.YAxis * epsModel;
			var xAxis = pfPlane.XAxis;
			var yAxis = pfPlane.YAxis;

			// Same control points as rounded rect (turn radius)
			Point3d p0 = origin + xAxis * radius;
			Point3d p1 = origin + yAxis * radius;
			Point3d p2 = origin + xAxis * (wInset - radius);

			Point3d p3 = origin + xAxis * wInset + yAxis * radius;
			Point3d p4 = origin + xAxis * wInset + yAxis * (hInset - radius);

			Point3d p5 = origin + xAxis * (wInset - radius) + yAxis * hInset;
			Point3d p6 = origin + xAxis * radius + yAxis * hInset;

			Point3d p7 = origin + yAxis * (hInset - radius);

			// Corner "pull-in" for cutting the corner (bigger = more cut)
			double diag = radius * (1.0 - 0.7071);

			Point3d s0 = origin + xAxis * (radius - diag) + yAxis * (radius - diag);
			Point3d s1 = origin + xAxis * (wInset - radius + diag) + yAxis * (radius - diag);
			Point3d s2 = origin + xAxis * (wInset - radius + diag) + yAxis * (hInset - radius + diag);
			Point3d s3 = origin + xAxis * (radius - diag) + yAxis * (hInset - radius + diag);

			var segments = new Curve[]
			{
				// same structure as rounded rect, but arc bulges use s0/s1/s2/s3
				new ArcCurve(new Arc(p0, s0, p1)),
				new LineCurve(p1, p7),

				new ArcCurve(new Arc(p7, s3, p6)),
				new LineCurve(p6, p5),

				new ArcCurve(new Arc(p5, s2, p4)),
				new LineCurve(p4, p3),

				new ArcCurve(new Arc(p3, s1, p2)),
				new LineCurve(p2, p0)
			};

			var joined = Curve.JoinCurves(segments, tol);
			if (joined == null || joined.Length == 0 || joined[0].IsClosed == false)
			{
				// fallback: leave as-is if join failed
				return pfBrep;
			}

			Point3d center =
				pfPlane.Origin +
				pfPlane.XAxis * (wModel * 0.5) +
				pfPlane.YAxis * (hModel * 0.5);

			double targetArea =
				wInset * hInset -
				(4.0 - Math.PI) * radius * radius;

			Func<Brep, double> discScore = DiscScore(center, targetArea, tol);

			if (TryTrimBrepByCurve(pfBrep, joined[0], tol, discScore, out var trimmed, out _)
			    && trimmed != null)
			{
				return trimmed;
			}

			return pfBrep;
		}

		/// <summary>
		/// Splits the Brep with the curve and keeps the lowest-scoring piece; on ties the earlier
		/// piece is kept. Null inputs, an empty split result, or every piece scoring
		/// double.MaxValue return false with a short warning.
		/// </summary>
		private static bool TryTrimBrepByCurve(
			Brep brep,
			Curve trimCurve,
			double tol,
			Func<Brep, double> score,
			out Brep trimmed,
			out string warning)
		{
			warning = null;
			trimmed = null;

			if (brep == null)
			{
				warning = "Brep was null.";
				return false;
			}

			if (trimCurve == null)
			{
				warning = "Trim curve was null.";
				return false;
			}

			var pieces = brep.Split(new[] { trimCurve }, tol);
			if (pieces == null || pieces.Length == 0)
			{
				warning = "Split failed.";
				return false;
			}

			Brep best = null;
			double bestScore = double.MaxValue;

			foreach (var piece in pieces)
			{
				double s = score(piece);

				if (s < bestScore)
				{
					bestScore = s;
					best = piece;
				}

			}

			if (best == null)
			{
				warning = "No suitable piece.";
				return false;
			}

			trimmed = best;
			return true;
		}

		/// <summary>
		/// Renames the material at the index only when the index is in range, the material exists
		/// and is not deleted, and the name differs; the change is written back quietly.
		/// </summary>
		private static void TryRenameMaterial(RhinoDoc doc, int matIndex, string newName)
		{
			if (matIndex < 0 || matIndex >= doc.Materials.Count)
				return;

			var current = doc.Materials[matIndex];
			if (current == null || current.IsDeleted)
				return;

			if (string.Equals(current.Name, newName, StringComparison.Ordinal))
				return;

			current.Name = newName;
			doc.Materials.Modify(current, matIndex, quiet: true);
		}

		private static Curve BuildInscribedCircle(Plane pfPlane, double w, double h, double eps)
		{
			// Inscribed circle radius
			double rInscribed = 0.5 * Math.Min(w, h) - eps;

			// Center of the plane-space rectangle
			var center = pfPlane.Origin +
			             pfPlane.XAxis * (w * 0.5) +
			             pfPlane.YAxis * (h * 0.5);

			// Same plane as the PictureFrame
			var circlePlane = new Plane(center, pfPlane.XAxis, pfPlane.YAxis);

			var circle = new Circle(circlePlane, rInscribed);
			return circle.ToNurbsCurve();
		}

		/// <summary>
		/// Bundles the scale and layout so the local conversion helpers can take one readonly
		/// argument.
		/// </summary>
		private struct TableToModel
		{
			public double scale;
			public RhinoTableLayout layout;
		}


		/// <summary>
		/// Stretch fills the box exactly. Example for a 100×50 box and a 400×100 image: Contain
		/// gives 100×25 and Cover gives 200×50. A zero box height treats the box as having the
		/// image's ratio, so Contain yields zero width and Cover keeps the box width.
		/// </summary>
		private static Size2d ComputeFittedSize(double boxW, double boxH, int pxW, int pxH, ImageCell.ImageFit fit)
		{
			if (fit == ImageCell.ImageFit.Stretch)
			{
				return new Size2d { Width = boxW, Height = boxH };
			}

			double imgAR = (double)pxW / pxH;
			double boxAR = boxH == 0 ? imgAR : boxW / boxH;

			// Default to stretched
			double fitW = boxW;
			double fitH = boxH;

			switch (fit)
			{
				case ImageCell.ImageFit.Contain:
					// Fit fully inside Box
					if (imgAR > boxAR)
					{
						// Too wide -> width fits, height shrinks
						fitH = boxW / imgAR;
					}
					else
					{
						// Too tall -> height fits, width shrinks
						fitW = boxH * imgAR;
					}

					break;

				case ImageCell.ImageFit.Cover:
					// Fill fully Box (caller should clip).
					if (imgAR > boxAR)
					{
						// Image wider than box -> height fits, width grows
						fitW = boxH * imgAR;
					}
					else
					{
						// Image taller than box -> width fits, height grows
						fitH = boxW / imgAR;
					}

					break;
			}

			return new Size2d { Width = fitW, Height = fitH };

		}

		private static int EnsureMaterialClonedFromPictureFrame(
			RhinoDoc doc,
			RhinoTableRuntimeContext ctx,
			string hash,
			int pictureFrameMaterialIndex)
		{
			// An out-of-range frame material index is passed through unchanged rather than cloned.
			if (pictureFrameMaterialIndex < 0 || pictureFrameMaterialIndex >= doc.Materials.Count)
				return pictureFrameMaterialIndex;

			// already cached for this render/context
			if (ctx.ImageMaterialIndexByHash.TryGetValue(hash, out int existing))
			{
				if (existing >= 0 && existing < doc.Materials.Count && !doc.Materials[existing].IsDeleted)
					return existing;
			}

			// clone the PictureFrame material
			var pfMat = doc.Materials[pictureFrameMaterialIndex];
			if (pfMat == null || pfMat.IsDeleted)
				return pictureFrameMaterialIndex;

			// The name takes at most the first 12 characters of the hash, so two hashes sharing
			// those 12 characters map to the same material.
			string desiredName = "TELSAZO_PFIMG_" + (hash.Length > 12 ? hash.Substring(0, 12) : hash);

			// reuse if it already exists
			int found = doc.Materials.Find(desiredName, ignoreDeletedMaterials: true);
			if (found >= 0)
			{
				ctx.ImageMaterialIndexByHash[hash] = found;
				return found;
			}

			var clone = new Rhino.DocObjects.Material();
			clone.CopyFrom(pfMat);                 // keep textures, bitmap, mapping/sockets, etc.
			clone.Name = desiredName;

			int idx = doc.Materials.Add(clone);
			ctx.ImageMaterialIndexByHash[hash] = idx;

			return idx;
		}
		/// <summary>
		/// Static, so written paths persist for the whole process and are shared by every document
		/// and context; keys use the output folder so one hash can map to separate files per
		/// workspace.
		/// </summary>
		private static readonly Dictionary<(string outputKey, string hash), string> _imageFileCache = new();

		/// <summary>
		/// Returns a path to a file holding the image bytes, named from the sanitized hash and an
		/// extension. Without an asset workspace it falls back to a shared folder under the system
		/// temp path.
		/// </summary>
		private static string EnsureImageFile(RhinoTableRuntimeContext ctx, ImageAssetPayload payload, string hash)
		{
			if (ctx == null) throw new ArgumentNullException(nameof(ctx));

			string safeHash = SanitizeForFilename(hash);
			string ext = GetExtension(payload);
			string name = safeHash + ext;

			string folder;
			string path;

			// Preferred: deterministic write under AssetWorkspace
			if (ctx.AssetWorkspace != null)
			{
				// stable subfolder for images
				string rel = System.IO.Path.Combine("images", name);
				path = ctx.AssetWorkspace.GetPath(rel);
				folder = ctx.AssetWorkspace.RootFolder;
			}
			else
			{
				// Fallback: old temp behavior
				folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TELSAZO_RhinoTables", "Images");
				System.IO.Directory.CreateDirectory(folder);
				path = System.IO.Path.Combine(folder, name);
			}

			var cacheKey = (outputKey: folder, hash);
			// A cached path is trusted only while the file still exists; otherwise the write step
			// runs again.
			if (_imageFileCache.TryGetValue(cacheKey, out var cached) && System.IO.File.Exists(cached))
				return cached;

			// Write if missing OR empty
			if (!System.IO.File.Exists(path) || new System.IO.FileInfo(path).Length == 0)
				System.IO.File.WriteAllBytes(path, payload.Bytes);

			_imageFileCache[cacheKey] = path;
			return path;
		}

		private static string SanitizeForFilename(string s)
		{

			// Null or empty input maps to a fixed placeholder so a file name always has a stem.
			if (string.IsNullOrEmpty(s))
				return "nohash";

			foreach (var ch in System.IO.Path.GetInvalidFileNameChars())
				s = s.Replace(ch, '_');

			return s;
		}

		/// <summary>
		/// Truncates to the same 12 characters used for material names, with the same placeholder
		/// for null or empty input.
		/// </summary>
		private static string ShortHash(string hash)
		{
			if (string.IsNullOrEmpty(hash)) return "nohash";
			return hash.Length > 12 ? hash.Substring(0, 12) : hash;
		}

		/// <summary>
		/// The extension hint wins over the MIME type and is trimmed, dotted and lowercased, so "
		/// PNG" becomes ".png".
		/// </summary>
		private static string GetExtension(ImageAssetPayload payload)
		{
			if (!string.IsNullOrWhiteSpace(payload.FileExtensionHint))
			{
				var h = payload.FileExtensionHint.Trim();
				if (!h.StartsWith(".")) h = "." + h;
				return h.ToLowerInvariant();
			}

			// crude mime mapping
			var mt = payload.MimeType?.ToLowerInvariant();
			if (!string.IsNullOrWhiteSpace(mt))
			{
				// Checks are substring matches in this order, so "image/jpeg" gives ".jpg"; an
				// unknown or missing type falls back to ".png".
				if (mt.Contains("png")) return ".png";
				if (mt.Contains("jpeg") || mt.Contains("jpg")) return ".jpg";
				if (mt.Contains("webp")) return ".webp";
				if (mt.Contains("bmp")) return ".bmp";
				if (mt.Contains("gif")) return ".gif";
			}

			return ".png";
		}
	}
}
