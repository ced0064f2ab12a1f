using System.Reflection;

[assembly: AssemblyTitle("LobbyCentral Server")]
[assembly: AssemblyVersion("8.4.0.0")]
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
