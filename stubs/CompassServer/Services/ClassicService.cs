// Stand-in for the backend server's SOAP service "classicServer" (namespace http://norsavex.com/classic,
// RPC/encoded), which the client's "classic" proxy calls for a machine's vector drawing: the stand-in
// draws the node's frame and one labelled row per child node of the setup it holds, with a traffic
// light position at the start of each row.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CompassServer.Data;
using CompassServer.Soap;
using static CompassServer.Soap.SoapResponse;

namespace CompassServer.Services
{
    public sealed class ClassicService : BackendService
    {
        public static readonly XNamespace Tns = "http://norsavex.com/classic";
        private const int Width = 400, RowHeight = 24, Margin = 10;

        public ClassicService(Backend backend) : base("classicServer", backend)
        {
            Operation("GetView", r =>
            {
                string key = r.Text(r.Operation, "key");
                List<PlantNode> rows = Children(key, out string name);
                int height = Margin * 2 + RowHeight * (rows.Count + 1);
                XElement Line(int x1, int y1, int x2, int y2) => Struct("Item", Tns + "LineVector", Int("color", 0), Int("thickness", 1),
                    Array("points", Tns + "LinePoint", new[] { Struct("Item", Tns + "LinePoint", Int("x", x1), Int("y", y1)), Struct("Item", Tns + "LinePoint", Int("x", x2), Int("y", y2)) }));
                var texts = new List<XElement> { TextAt(Margin + 4, Margin + 4, name) };
                texts.AddRange(rows.Select((n, i) => TextAt(Margin + 28, Margin + RowHeight * (i + 1) + 4, n.Name)));
                XElement drawing = Struct("drawing", Tns + "VectorDrawing",
                    Int("width", Width), Int("height", height),
                    Array("lines", Tns + "LineVector", new[]
                    {
                        Line(0, 0, Width - 1, 0), Line(Width - 1, 0, Width - 1, height - 1),
                        Line(Width - 1, height - 1, 0, height - 1), Line(0, height - 1, 0, 0),
                    }),
                    Array("arcs", Tns + "ArcVector", new XElement[0]),
                    Array("texts", Tns + "TextVector", texts));
                return Rpc(r, drawing, Positions("trafficList", key, rows));
            });
            Operation("GetTrafficPosition", r =>
            {
                string key = r.Text(r.Operation, "key");
                return Rpc(r, Positions("trafficList", key, Children(key, out _)));
            });
        }

        private List<PlantNode> Children(string key, out string name)
        {
            Split(key, out _, out string relative);
            string db = DbOf(relative);
            IList<PlantNode> nodes = relative.Length == 0 ? new PlantNode[0] : Backend.Plant.Nodes(db);
            name = nodes.FirstOrDefault(n => n.Key == relative)?.Name ?? key;
            return nodes.Where(n => n.Parent == relative).ToList();
        }

        private static XElement TextAt(int x, int y, string text) =>
            Struct("Item", Tns + "TextVector", Int("color", 0), Int("x", x), Int("y", y), Float("size", 10), String("text", text));

        private static XElement Positions(string name, string key, IEnumerable<PlantNode> rows)
        {
            Split(key, out string server, out _);
            return Array(name, Tns + "TrafficPosition", rows.Select((n, i) => Struct("Item", Tns + "TrafficPosition",
                String("key", Full(server, n.Key)), Int("XPosition", Margin + 8), Int("YPosition", Margin + RowHeight * (i + 1) + 8))));
        }
    }
}
