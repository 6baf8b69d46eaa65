// Stand-in for the game's cloud file host: starts the asset server (AssetServer.cs) and serves until stopped.
//   dotnet run --project stubs/AssetServer [port] [bundle root]
// The port defaults to the one in the shipped setting 001_Assets/src/Assets/Resources/AssetBundleBaseURI.txt.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Forest.AssetServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var repo = FindRepository();
            var port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort(repo);
            var root = args.Length > 1 ? args[1] : Path.Combine(repo, "001_Assets", "src", "Assets", "AssetBundles");
            using (var server = new AssetServer(root, port))
            {
                server.Start();
                Console.WriteLine("Asset server on " + server.BaseUri + " serving " + server.BundleRoot);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        static string FindRepository()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "001_Assets", "src"))) { return dir.FullName; }
                }
            }
            throw new InvalidOperationException("001_Assets/src not found above " + Directory.GetCurrentDirectory());
        }

        static int DefaultPort(string repo)
        {
            var setting = Path.Combine(repo, "001_Assets", "src", "Assets", "Resources", "AssetBundleBaseURI.txt");
            return int.Parse(Regex.Match(File.ReadAllText(setting), @":(\d+)").Groups[1].Value);
        }
    }
}
