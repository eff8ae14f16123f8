using System;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Option(string name) => Array.IndexOf(args, name) is var i and >= 0 ? args[i + 1] : null;
            using var host = new ExampleHost(Console.Out, Option("--settings"), Option("--timelines"), Option("--desktop"));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                    Console.WriteLine(host.Execute(line));
            }
        }
    }
}
