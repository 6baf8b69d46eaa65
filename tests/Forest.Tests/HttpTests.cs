using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Priratix;
using Xunit;

namespace Forest.Tests
{
    public class HttpTests
    {
        static HttpResult Wait(HttpTextRequest request)
        {
            for (int i = 0; i < 500 && !request.IsFinished; ++i) {
                Thread.Sleep(10);
            }
            return request.Result;
        }

        [Fact]
        public void TextRequestGetsTheServedText()
        {
            var port = TestHost.FreePort();
            using (var listener = new HttpListener()) {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                listener.BeginGetContext(ar => {
                    var ctx = listener.EndGetContext(ar);
                    var body = Encoding.UTF8.GetBytes(ctx.Request.Url.AbsolutePath == "/1/table.json" ? "{\"a\":\"森\"}" : "?");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }, null);
                var request = new HttpTextRequest("http://127.0.0.1:" + port + "/1/table.json", 5f);
                Assert.Equal(HttpResult.Success, Wait(request));
                Assert.Equal("{\"a\":\"森\"}", request.Text);
            }
        }

        [Fact]
        public void DeadPortIsAnErrorAndASilentServerTimesOut()
        {
            var dead = new HttpTextRequest("http://127.0.0.1:" + TestHost.FreePort() + "/x", 5f);
            Assert.Equal(HttpResult.Error, Wait(dead));
            Assert.Null(dead.Text);

            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try {
                var port = ((IPEndPoint)silent.LocalEndpoint).Port;
                var slow = new HttpTextRequest("http://127.0.0.1:" + port + "/x", 0.3f);
                Assert.Equal(HttpResult.TimedOut, Wait(slow));
            } finally {
                silent.Stop();
            }
        }
    }
}
