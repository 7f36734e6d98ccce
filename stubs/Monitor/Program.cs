// Stand-in for the Monitor application that the launcher starts for an approved Shopper:
// it prints the endpoint it was given and runs until it is ended.
using System;
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("Monitor running for " + String.Join(":", args));
        Thread.Sleep(Timeout.Infinite);
    }
}
