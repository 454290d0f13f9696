// Stand-in for the backend server's plain HTTP pages (the backend is not in this repository) that the
// client reads: /Xplorer/config/mstates, the user's machine-state names ("@mstate N: "long", "short""
// lines, code page 1252) from the machine-state definitions the setup service saved, and
// /Xplorer/version.php, the server's versions as HTML lines ("<br>" ends each line).
using System.Linq;
using System.Net;
using System.Text;
using CompassServer.Data;

namespace CompassServer.Services
{
    public static class Pages
    {
        public const string MachineStatesPath = "/Xplorer/config/mstates";
        public const string VersionPath = "/Xplorer/version.php";

        public static void MachineStates(HttpListenerContext context, Backend backend)
        {
            var names = new string[6];
            foreach (string db in backend.Plant.Databases())
            {
                foreach (var saved in backend.Saved.All(db, "MachineStateDefinitions"))
                {
                    foreach (var definition in saved.Value.Elements())
                    {
                        string name = definition.Elements().Where(e => e.Name.LocalName == "MachineStateName").Select(e => e.Value).FirstOrDefault();
                        int.TryParse(definition.Elements().Where(e => e.Name.LocalName == "MachineStateValue").Select(e => e.Value).FirstOrDefault(), out int value);
                        if (value >= 0 && value < names.Length && !string.IsNullOrEmpty(name) && names[value] == null)
                            names[value] = name.Replace("\"", "'");
                    }
                }
            }
            var text = new StringBuilder("# machine state names: number: \"long\", \"short\"\n");
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] != null)
                    text.Append("@mstate ").Append(i).Append(": \"").Append(names[i]).Append("\", \"\"\n");
            }
            Send(context, "text/plain; charset=windows-1252", Encoding.GetEncoding(1252).GetBytes(text.ToString()));
        }

        public static void Version(HttpListenerContext context, AboutService about, Backend backend)
        {
            string html = "<html><body>\n" +
                          $"Version: {about.Version}<br>\n" +
                          $"Build: {about.BuildId}<br>\n" +
                          $"Database version: {about.DatabaseVersion}<br>\n" +
                          $"CMM interface version: {AboutService.CmmInterfaceVersion}<br>\n" +
                          $"Databases: {string.Join(", ", backend.Plant.Databases())}<br>\n" +
                          "</body></html>\n";
            Send(context, "text/html; charset=utf-8", new UTF8Encoding(false).GetBytes(html));
        }

        private static void Send(HttpListenerContext context, string type, byte[] content)
        {
            context.Response.StatusCode = 200;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = content.Length;
            if (context.Request.HttpMethod != "HEAD")
                context.Response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
