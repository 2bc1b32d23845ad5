// Stand-in for the web page that hosts the plug-in: starts the app on a site folder, then reads
// one command a line from standard input until it ends.
// dotnet run --project stubs/Host -- SITE [INITPARAMS] [WIDTHxHEIGHT]
using System;
using System.Linq;
using StandIn;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: Host SITE [INITPARAMS] [WIDTHxHEIGHT]");
    return 2;
}
var size = args.Skip(1).Select(a => a.Split('x')).FirstOrDefault(s => s.Length == 2 && s.All(n => n.Length > 0 && n.All(char.IsDigit)));
var initParams = args.Skip(1).FirstOrDefault(a => a.Contains('='));
PlugIn.Start(() => new SimpleViewer_SL.App(), args[0], initParams, size == null ? 1024 : int.Parse(size[0]), size == null ? 768 : int.Parse(size[1]));
for (string line; (line = Console.ReadLine()) != null;)
    PlugIn.Command(line);
PlugIn.Exit();
return 0;
