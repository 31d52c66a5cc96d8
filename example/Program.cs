// Reads the example's commands from standard input, one a line; see README.md.
using System;

var host = new Host();
string line;
while ((line = Console.ReadLine()) != null && host.Execute(line))
{
}
host.Unload();
