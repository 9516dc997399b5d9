// Runs the music-service stand-in alone: dotnet run --project stubs/MusicService -- PORT
using System;
using System.Threading;

namespace MusicService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            MusicServer server = new MusicServer(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("Music service listening on port " + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
