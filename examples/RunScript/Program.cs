using System;
using Upsilon;

// Runs the .yup file named on the command line and prints the value the script returns.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: RunScript <file.yup>");
    return 1;
}

var script = Executor.ParseFile(args[0]);
if (script == null)
{
    Console.Error.WriteLine($"Can't read '{args[0]}'.");
    return 1;
}

Console.WriteLine(script.Evaluate());
return 0;
