/*
 * Render parses each file once into a cache and sets a transform from the viewBox (or the width
 * and height attributes) to the bitmap. It then walks every element in document order: Shape turns
 * each drawable element into a GraphicsPath, with AddPathData reading path data, and Paint fills
 * and strokes the path with colours taken from the element or its ancestors. Numbers is the shared
 * parser for every numeric attribute. Later elements are painted over earlier ones.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace UccAPI
{
    /// <summary>
    /// Draws the skin's SVG icons into bitmaps: the shapes rect, circle, ellipse, line, polyline,
    /// polygon and path (M, L, H, V, C, Q, Z; arcs as straight lines), each filled and stroked as
    /// its fill and stroke attributes say, scaled from the viewBox to the bitmap. A tint colour
    /// replaces every colour but "none", as the client colours its monochrome icons.
    /// </summary>
    internal static class UccSvgRenderer
    {
        // Each file is read and parsed once, as the skin's other images are loaded once.
        private static readonly ConcurrentDictionary<string, XElement> s_roots = new ConcurrentDictionary<string, XElement>();

        internal static Bitmap Render(string svgFilePath, Size size, Color? tint)
        {
            var bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
            // GetOrAdd may load a new file twice when two threads ask for it at once. A file that
            // fails to load throws and is not cached.
            var root = s_roots.GetOrAdd(svgFilePath, path => XDocument.Load(path).Root);
            if (root == null)
            {
                return bitmap;
            }
            var viewBox = Numbers((string)root.Attribute("viewBox"));
            // With viewBox "0 0 24 24" the drawing is 24 units wide. Without a viewBox, the width
            // attribute is used, and without that the bitmap's own width, which gives a scale of
            // 1.
            var width = viewBox.Length == 4 ? viewBox[2] : Number((string)root.Attribute("width"), bitmap.Width);
            var height = viewBox.Length == 4 ? viewBox[3] : Number((string)root.Attribute("height"), bitmap.Height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // Width and height are scaled separately, so a non-square bitmap stretches the
                // icon. Math.Max keeps a zero size from dividing by zero.
                graphics.ScaleTransform(bitmap.Width / Math.Max(width, 1f), bitmap.Height / Math.Max(height, 1f));
                if (viewBox.Length == 4)
                {
                    // Because it is prepended after the scale, the shift applies first. With
                    // viewBox "2 2 20 20" on a 40-pixel bitmap, point (2,2) lands at 0 and (22,22)
                    // at 40.
                    graphics.TranslateTransform(-viewBox[0], -viewBox[1]);
                }
                // Groups and other non-shapes yield no path and are skipped, but their fill and
                // stroke still reach their descendants through Inherited.
                foreach (var element in root.Descendants())
                {
                    using (var path = Shape(element))
                    {
                        if (path != null)
                        {
                            Paint(graphics, path, element, tint);
                        }
                    }
                }
            }
            return bitmap;
        }

        private static GraphicsPath Shape(XElement e)
        {
            var path = new GraphicsPath();
            // This reads the first number of an attribute, or 0 when the attribute is missing, so
            // a rect without a width has no area.
            float A(string name) => Number((string)e.Attribute(name), 0f);
            switch (e.Name.LocalName)
            {
                case "rect":
                    path.AddRectangle(new RectangleF(A("x"), A("y"), A("width"), A("height")));
                    break;
                case "circle":
                    // GDI+ takes a bounding box, so the centre is moved back by the radius: cx 12,
                    // cy 12 and r 10 give a 20 by 20 box at (2,2).
                    path.AddEllipse(A("cx") - A("r"), A("cy") - A("r"), 2 * A("r"), 2 * A("r"));
                    break;
                case "ellipse":
                    path.AddEllipse(A("cx") - A("rx"), A("cy") - A("ry"), 2 * A("rx"), 2 * A("ry"));
                    break;
                case "line":
                    path.AddLine(A("x1"), A("y1"), A("x2"), A("y2"));
                    break;
                case "polyline":
                case "polygon":
                    var n = Numbers((string)e.Attribute("points"));
                    // Numbers are paired in order and an odd last one is dropped, so "0,0 10,0
                    // 10,10" gives three points. Fewer than two points leave the path empty, which
                    // paints nothing.
                    var points = Enumerable.Range(0, n.Length / 2).Select(i => new PointF(n[2 * i], n[2 * i + 1])).ToArray();
                    if (points.Length > 1)
                    {
                        path.AddLines(points);
                        if (e.Name.LocalName == "polygon")
                        {
                            path.CloseFigure();
                        }
                    }
                    break;
                case "path":
                    AddPathData(path, (string)e.Attribute("d") ?? string.Empty);
                    break;
                default:
                    path.Dispose();
                    return null;
            }
            return path;
        }

        private static void AddPathData(GraphicsPath path, string data)
        {
            var current = PointF.Empty;
            var start = PointF.Empty;
            // Each match is one command letter with the numbers up to the next letter. Anything
            // before the first letter is ignored.
            foreach (Match command in Regex.Matches(data, @"([MmLlHhVvCcQqZzAaSsTt])([^MmLlHhVvCcQqZzAaSsTt]*)"))
            {
                var letter = command.Groups[1].Value[0];
                var relative = char.IsLower(letter);
                var n = Numbers(command.Groups[2].Value);
                // Relative coordinates are added to the current point as it stands at the call, so
                // every point of one curve segment refers to that segment's start.
                PointF P(int i) => relative ? new PointF(current.X + n[i], current.Y + n[i + 1]) : new PointF(n[i], n[i + 1]);
                switch (char.ToUpperInvariant(letter))
                {
                    case 'M':
                        for (var i = 0; i + 1 < n.Length; i += 2)
                        {
                            var point = P(i);
                            // The first pair starts a new figure and is remembered as the point Z
                            // returns to. Further pairs are drawn as lines.
                            if (i == 0)
                            {
                                path.StartFigure();
                                start = point;
                            }
                            else
                            {
                                path.AddLine(current, point);
                            }
                            current = point;
                        }
                        break;
                    case 'L':
                    case 'T':
                        for (var i = 0; i + 1 < n.Length; i += 2)
                        {
                            var point = P(i);
                            path.AddLine(current, point);
                            current = point;
                        }
                        break;
                    case 'H':
                        foreach (var x in n)
                        {
                            var point = new PointF(relative ? current.X + x : x, current.Y);
                            path.AddLine(current, point);
                            current = point;
                        }
                        break;
                    case 'V':
                        foreach (var y in n)
                        {
                            var point = new PointF(current.X, relative ? current.Y + y : y);
                            path.AddLine(current, point);
                            current = point;
                        }
                        break;
                    case 'C':
                        for (var i = 0; i + 5 < n.Length; i += 6)
                        {
                            var end = P(i + 4);
                            path.AddBezier(current, P(i), P(i + 2), end);
                            current = end;
                        }
                        break;
                    case 'Q':
                    case 'S':
                        for (var i = 0; i + 3 < n.Length; i += 4)
                        {
                            var control = P(i);
                            var end = P(i + 2);
                            // A quadratic curve is drawn as a cubic that uses its one control
                            // point twice. S uses its first pair the same way.
                            path.AddBezier(current, control, control, end);
                            current = end;
                        }
                        break;
                    case 'A':
                        for (var i = 0; i + 6 < n.Length; i += 7)
                        {
                            // Only the arc's end point, the last two of its seven numbers, is
                            // used.
                            var end = P(i + 5);
                            path.AddLine(current, end);
                            current = end;
                        }
                        break;
                    case 'Z':
                        // For example, "M2 2 l10 0 v10 z" draws (2,2), (12,2) and (12,12), then
                        // closes back to (2,2), which becomes the current point for any following
                        // relative command.
                        path.CloseFigure();
                        current = start;
                        break;
                }
            }
        }

        /// <summary>
        /// Fill (black unless given) and stroke (none unless given), from the element or the
        /// nearest ancestor that sets them.
        /// </summary>
        private static void Paint(Graphics graphics, GraphicsPath path, XElement element, Color? tint)
        {
            // A shape with no fill on itself or any ancestor is black, and no stroke is drawn
            // unless one is set.
            var fill = Inherited(element, "fill") ?? "black";
            var stroke = Inherited(element, "stroke") ?? "none";
            if (fill != "none" && TryColor(fill, tint, out var fillColor))
            {
                using (var brush = new SolidBrush(fillColor))
                {
                    graphics.FillPath(brush, path);
                }
            }
            if (stroke != "none" && TryColor(stroke, tint, out var strokeColor))
            {
                // The width is in drawing units and is scaled with the drawing, so stroke-width 2
                // in a 24-unit icon drawn at 48 pixels is 4 pixels wide.
                using (var pen = new Pen(strokeColor, Number(Inherited(element, "stroke-width"), 1f)))
                {
                    graphics.DrawPath(pen, path);
                }
            }
        }

        private static string Inherited(XElement element, string name)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                var value = (string)e.Attribute(name);
                if (value != null)
                {
                    // The nearest setting wins, so a shape's own fill overrides its group's.
                    return value.Trim();
                }
            }
            return null;
        }

        private static bool TryColor(string text, Color? tint, out Color color)
        {
            // The out value must be set on every path. With a tint, the tint is the answer for any
            // colour text, even one that could not be parsed.
            color = tint ?? Color.Black;
            if (tint.HasValue)
            {
                return true;
            }
            try
            {
                // Without a tint, text that FromHtml cannot read skips only that fill or stroke
                // rather than failing the whole icon.
                color = ColorTranslator.FromHtml(text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static float Number(string text, float fallback)
        {
            var numbers = Numbers(text);
            // Text after the first number is ignored, so "24px" gives 24.
            return numbers.Length > 0 ? numbers[0] : fallback;
        }

        private static float[] Numbers(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new float[0];
            }
            var numbers = new List<float>();
            // Signs and a second dot also separate numbers, as in compact path data: "10-5.5.5"
            // yields 10, -5.5 and 0.5. Exponents such as 1e-3 are kept.
            foreach (Match match in Regex.Matches(text, @"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?"))
            {
                numbers.Add(float.Parse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            return numbers.ToArray();
        }
    }
}
