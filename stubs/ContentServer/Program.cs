// Starts the stand-in for the customer's backend and content host from the command line.
// Usage: ContentServer [--verbose] [address] [contentFolder]
// It serves until it is killed or its standard input closes (a standard input of /dev/null is ignored).
using System;
using System.IO;
using System.Threading;

namespace ContentServer
{
    public static class Program
    {
        public const string DefaultAddress = "127.0.0.7";

        /// <summary>
        /// The sample content copied beside the program.
        /// </summary>
        public static string DefaultContentFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "content"); }
        }

        public static int Main(string[] args)
        {
            bool verbose = false;
            string address = DefaultAddress;
            string contentFolder = DefaultContentFolder;
            int position = 0;

            foreach (string arg in args)
            {
                if (arg == "--verbose" || arg == "-v")
                {
                    verbose = true;
                }
                else if (arg == "--help" || arg == "-h")
                {
                    Console.WriteLine("Usage: ContentServer [--verbose] [address] [contentFolder]");
                    Console.WriteLine("  address        loopback address to listen on, port 80 (default " + DefaultAddress + ")");
                    Console.WriteLine("  contentFolder  folder to serve (default the content folder beside the program)");
                    return 0;
                }
                else if (position == 0)
                {
                    address = arg;
                    position++;
                }
                else if (position == 1)
                {
                    contentFolder = arg;
                    position++;
                }
                else
                {
                    Console.Error.WriteLine("Unexpected argument: " + arg);
                    return 2;
                }
            }

            using (var server = new Server(address, contentFolder) { Verbose = verbose })
            {
                try
                {
                    server.Start();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Can't start the content server on " + address + ":" + Server.Port + ": " + e.Message);
                    return 1;
                }

                Console.WriteLine("Content server: BaseURL {0} WebRequestURL {1} serving {2}", server.BaseURL, server.WebRequestURL, server.ContentFolder);

                var stopped = new ManualResetEventSlim(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stopped.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stopped.Set();

                if (!IsStandardInputNull())
                {
                    var reader = new Thread(() =>
                    {
                        try
                        {
                            while (Console.In.ReadLine() != null)
                            {
                            }
                        }
                        catch (IOException)
                        {
                        }
                        stopped.Set();
                    });
                    reader.IsBackground = true;
                    reader.Start();
                }

                stopped.Wait();
                server.Stop();
            }

            return 0;
        }

        /// <summary>
        /// A process started in the background of a shell reads /dev/null: that is no reason to stop.
        /// </summary>
        static bool IsStandardInputNull()
        {
            try
            {
                var link = new FileInfo("/proc/self/fd/0").LinkTarget;
                return link == "/dev/null";
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
