using System;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var host = new ExampleHost(Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                    Console.WriteLine(host.Execute(line));
            }
        }
    }
}
