// Example caller: sends its command line with SendCmdA, or with SendCmdW after -w, and prints
// what the call returned.
using System;

bool w = args.Length > 0 && args[0] == "-w";
string cmd = string.Join(" ", args, w ? 1 : 0, args.Length - (w ? 1 : 0));
Console.WriteLine(w ? DwimeApi.SendCmdW(cmd) : DwimeApi.SendCmdA(cmd));
