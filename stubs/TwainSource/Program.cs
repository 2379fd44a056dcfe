// Stand-in for a TWAIN data source inside a TWAIN client program: listens on 127.0.0.1 at the
// TWAIN port (the first argument, else 50703) and prints each notification and the file it names.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace TwainSource
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 50703;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("TWAIN data source listening on 127.0.0.1:" + port);
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                {
                    var parts = (reader.ReadLine() ?? "").Split('\t');
                    Console.WriteLine("Notification: " + parts[0]);
                    if (parts.Length > 1 && File.Exists(parts[1]))
                        Console.WriteLine("Transferred file: {0} ({1} bytes)", parts[1], new FileInfo(parts[1]).Length);
                    if (parts[0] == "CLOSE")
                        Console.WriteLine("Client program closed");
                }
            }
        }
    }
}
