// The example: does the host's part (see Host), then runs the commands given on the command line.
using System;

var host = new Example.Host();
Console.WriteLine(host.Found());
host.Execute(args, Console.Out);
