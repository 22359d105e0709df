// Stand-in for iikoFront: a plain in-memory host; renders receipt markup as plain text, 42 characters wide.
namespace Resto.Front.Api.InMemory
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    internal static class ReceiptRenderer
    {
        public const int Width = 42;

        public static string Render(XElement markup)
        {
            var lines = new List<string>();
            if (markup != null) Render(markup, lines);
            return string.Join("\n", lines);
        }

        private static void Render(XNode node, List<string> lines)
        {
            if (node is XText text)
            {
                lines.AddRange(text.Value.Split('\n').Select(line => line.TrimEnd('\r')));
                return;
            }

            if (!(node is XElement element)) return;
            switch (element.Name.LocalName)
            {
                case "np":
                    lines.Add(string.Empty);
                    break;
                case "line":
                    lines.Add(new string('-', Width));
                    break;
                case "pair":
                    lines.AddRange(Pair((string)element.Attribute("left") ?? "", (string)element.Attribute("right") ?? ""));
                    break;
                case "center":
                    var inner = new List<string>();
                    foreach (var child in element.Nodes()) Render(child, inner);
                    lines.AddRange(inner.Select(line => Align(line, Width, "center").TrimEnd()));
                    break;
                case "table":
                    lines.AddRange(Table(element));
                    break;
                default: // left, f2 (large font: its text as is) and any other element: the children in order
                    foreach (var child in element.Nodes()) Render(child, lines);
                    break;
            }
        }

        private static IEnumerable<string> Pair(string left, string right)
        {
            if (left.Length + right.Length < Width) return new[] { left + right.PadLeft(Width - left.Length) };
            return new[] { left, right.PadLeft(Width) };
        }

        private static IEnumerable<string> Table(XElement table)
        {
            var columns = table.Element("columns")?.Elements("column").ToList() ?? new List<XElement>();
            if (columns.Count == 0) yield break;
            var widths = columns.Select(column => (int?)column.Attribute("width")).ToList();
            var free = widths.Count(width => width == null);
            var rest = Math.Max(0, Width - widths.Sum(width => width ?? 0));
            var shared = widths.Select(width => width ?? (free == 0 ? 0 : rest / free)).ToList();
            var cells = table.Element("cells")?.Elements("ct").Select(cell => cell.Value).ToList() ?? new List<string>();
            for (var start = 0; start < cells.Count; start += columns.Count)
            {
                var row = string.Concat(Enumerable.Range(0, columns.Count).Select(i =>
                    Align(Cut(start + i < cells.Count ? cells[start + i] : "", shared[i]), shared[i], (string)columns[i].Attribute("align") ?? "left")));
                yield return row.TrimEnd();
            }
        }

        private static string Cut(string text, int width) => text.Length > width ? text.Substring(0, width) : text;

        private static string Align(string text, int width, string align)
        {
            if (text.Length >= width) return text;
            switch (align)
            {
                case "right": return text.PadLeft(width);
                case "center": return text.PadLeft((width + text.Length) / 2).PadRight(width);
                default: return text.PadRight(width);
            }
        }
    }
}
