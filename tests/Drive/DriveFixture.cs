using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.Drive
{
    /// <summary>
    /// Starts two simulated drives through stubs/drive.sh for the tests of the "Drive" collection
    /// (a V2 drive on PortV2, a V1-only drive on PortV1, each on the first unused /dev/ttyACM*)
    /// and stops them afterwards. Test classes that need a drive join the collection with
    /// [Collection(DriveCollection.Name)].
    /// </summary>
    public class DriveFixture : IDisposable
    {
        public static string PortV2 { get; private set; }
        public static string PortV1 { get; private set; }
        public static readonly string RepoRoot = FindRepoRoot();

        public DriveFixture()
        {
            PortV2 = DriveScript("start free").Split(' ')[3];
            PortV1 = DriveScript("start free --v1").Split(' ')[3];
        }

        public void Dispose()
        {
            DriveScript("stop " + PortV2);
            DriveScript("stop " + PortV1);
        }

        /// <summary>Runs drive.sh; start prints "simulated drive on PORT -> PTY".</summary>
        static string DriveScript(string args)
        {
            var psi = new ProcessStartInfo("sh", "\"" + Path.Combine(RepoRoot, "stubs", "drive.sh") + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException("drive.sh " + args + ": " + output);
                return output;
            }
        }

        static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "drive.sh")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new DirectoryNotFoundException("stubs/drive.sh");
        }
    }

    [CollectionDefinition(Name)]
    public class DriveCollection : ICollectionFixture<DriveFixture>
    {
        public const string Name = "Drive";
    }
}
