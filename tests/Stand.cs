using System;
using System.IO;
using IqrfNetworkStub;

namespace IqrfTests
{
    /// <summary>
    /// Starts the coordinator stand-in on a link of its own in a temp folder.
    /// </summary>
    static class Stand
    {
        public static CoordinatorStub Start(out string port, string network = null)
        {
            string folder = Directory.CreateTempSubdirectory("iqrf").FullName;
            port = Path.Combine(folder, "COM6");
            string networkPath = Path.Combine(AppContext.BaseDirectory, "network.txt");
            if (network != null)
            {
                networkPath = Path.Combine(folder, "network.txt");
                File.WriteAllText(networkPath, network);
            }
            return new CoordinatorStub(port, networkPath);
        }
    }
}
