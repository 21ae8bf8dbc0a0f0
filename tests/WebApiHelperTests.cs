using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Tao.Helper;
using Xunit;

namespace Tao.Tests
{
    public class WebApiHelperTests
    {
        [Fact]
        public async Task GetLatestVersionReadsTheServedVersionAndThrowsOnNotFound()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var server = Task.Run(async () =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = await listener.GetContextAsync();
                    if (context.Request.QueryString["productCode"] == "TAO")
                    {
                        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"CurrentVersion\":1.5}"));
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            });

            var model = await WebApiHelper.GetLatestVersion($"{url}version", "TAO", "");
            Assert.Equal(1.5, model.CurrentVersion);
            await Assert.ThrowsAsync<HttpRequestException>(() => WebApiHelper.GetLatestVersion($"{url}version", "OTHER", ""));
            await server;
        }
    }
}
