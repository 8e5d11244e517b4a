// The host's part, and no more: loads every exported IAddin and IAddinInstallation from the
// add-in folder (./addins) with MEF and calls them.
//   request <add-in name> <contract> <command> [payload]
//   requests: one request a line from standard input, "<add-in name> <contract> <command> [payload]", all in this one
//     process, as the service keeps an add-in between calls (work that a command starts in the background goes on)
//   event <add-in name> <event name> [event args JSON]
//   install [previous version]
//   uninstall
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Evritra.Vantage.Addin;
using Newtonsoft.Json.Linq;

namespace AddinHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var folder = Path.GetFullPath("addins");
            using (var container = new CompositionContainer(new DirectoryCatalog(folder)))
            {
                switch (args.FirstOrDefault())
                {
                    case "request" when args.Length >= 4:
                        return Send(container, args[1], args[2], args[3], args.ElementAtOrDefault(4));
                    case "requests":
                        for (string line; (line = Console.ReadLine()) != null;)
                        {
                            var request = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                            if (request.Length >= 3)
                                Send(container, request[0], request[1], request[2], request.ElementAtOrDefault(3));
                        }
                        return 0;
                    case "event" when args.Length >= 3:
                        var e = new JObject { ["Name"] = args[2], ["EventArgs"] = args.ElementAtOrDefault(3) };
                        return Send(container, args[1], "Evritra.Vantage.EventHub", "EventRecieved", e.ToString(Newtonsoft.Json.Formatting.None));
                    case "install":
                        foreach (var installation in container.GetExportedValues<IAddinInstallation>())
                            installation.Install(args.ElementAtOrDefault(1));
                        return 0;
                    case "uninstall":
                        foreach (var installation in container.GetExportedValues<IAddinInstallation>())
                            installation.Uninstall();
                        return 0;
                    default:
                        Console.Error.WriteLine("usage: request <add-in> <contract> <command> [payload] | requests | event <add-in> <event> [args] | install [version] | uninstall");
                        return 2;
                }
            }
        }

        private static int Send(CompositionContainer container, string name, string contract, string command, string payload)
        {
            var addin = container.GetExportedValues<IAddin>().FirstOrDefault(a => a.Name == name);
            if (addin == null)
            {
                Console.Error.WriteLine("no add-in named " + name);
                return 1;
            }
            var request = new JObject { ["contract"] = contract, ["command"] = command, ["payload"] = payload };
            Console.WriteLine(addin.HandleRequest(request.ToString(Newtonsoft.Json.Formatting.None), p => Console.WriteLine("progress: " + p)));
            return 0;
        }
    }
}
