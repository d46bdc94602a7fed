using System.Linq;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Server;
using Microsoft.AspNetCore.Builder;

namespace Callator.Huiwu.Tests
{
    /// <summary>Starts the server stand-in in-process on a free loopback port and points NewRestHelper at it.</summary>
    public sealed class ServerFixture : System.IDisposable
    {
        public DataStore Store { get; } = DataStore.Load();
        public string Url { get; }
        private readonly WebApplication _app;

        public ServerFixture()
        {
            _app = ServerHost.Create(Store, 0);
            _app.StartAsync().GetAwaiter().GetResult();
            Url = _app.Urls.First() + "/";
            NewRestHelper.Instance.BaseUrl = Url;
        }

        public void Dispose() => _app.StopAsync().GetAwaiter().GetResult();
    }
}
