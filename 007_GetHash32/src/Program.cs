/*
 * Prints the first argument's string hash and also returns it as the exit code.
 */
using System;

namespace GetHash32
{
    class Program
    {
        static int Main(string[] args)
        {
            // Throws IndexOutOfRangeException when run with no arguments.
            var hash = args[0].GetHashCode();
            Console.WriteLine(hash);
            return hash;
        }
    }
}
