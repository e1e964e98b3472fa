using System;
using System.IO;
using System.Linq;
using BrileRen.Host;
using BrileRen.Server;
using BrileRen.Views;
using Forms.Headless;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrileRen.Tests
{
    /// <summary>
    /// Each test: the server stand-in (one for the run, on a free loopback port), a data folder of the test's own,
    /// and the App as the host starts it, on its home page.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        static readonly Lazy<string> Api = new Lazy<string>(() =>
        {
            var server = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }, Directory.CreateTempSubdirectory("brileren-server").FullName);
            server.StartAsync().GetAwaiter().GetResult();
            return server.Urls.First() + "/api/v1";
        });

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("BRILEREN_API_URL", Api.Value);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("brileren-data").FullName);
            BrileRen.Host.Program.Start();
            HeadlessPlatform.WaitForPage<InicioPage>();
        }

        public void Dispose()
        {
            Assert.Empty(HeadlessPlatform.Errors);
        }
    }
}
