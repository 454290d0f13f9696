using System.Reflection;
using System.Runtime.InteropServices;
using log4net.Config;

[assembly: AssemblyTitle("compass")]
[assembly: AssemblyDescription("")]
[assembly: Guid("8BE2190A-DBB2-463e-B329-8E6581DD8769")]

[assembly: XmlConfigurator(Watch = true, ConfigFile = "Log4Net.config")]
