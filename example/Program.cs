// Starts the example host and runs the command lines read from standard input (see README.md).
using System;
using SuperFlat.Example;

Host host = new Host();
string line;
while ((line = Console.ReadLine()) != null)
{
    try
    {
        string report = host.Run(line);
        if (report != null)
        {
            Console.WriteLine(report);
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
    {
        Console.WriteLine($"cannot run \"{line}\": {e.Message}");
    }
}
