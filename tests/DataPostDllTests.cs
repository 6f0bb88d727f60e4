/*
 * Tests DataPostDll over HTTP against a CloudStub listener that the constructor starts on a free
 * loopback port and Dispose closes. xUnit builds a new instance for each test, so each test gets
 * its own listener and a post count that starts at zero. Replies are compared as exact JSON text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SyraLin.Tests
{
    public class DataPostDllTests : IDisposable
    {
        readonly IPostData cloud = new DataPostDll();
        readonly string url = "http://127.0.0.1:" + FreePort();
        readonly HttpListener server;

        public DataPostDllTests()
        {
            server = CloudStub.Program.Start(url + "/");
        }

        public void Dispose()
        {
            server.Close();
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void PostDataIsKeptAndCountedByGetStatus()
        {
            // The stub's received value is the length in bytes of the body it read, so hello gives
            // 5 and {} gives 2, and GetStatus then counts both posts.
            Assert.Equal("{\"path\":\"/api/LiveData\",\"received\":5}", cloud.PostData(url, "hello", "/api/LiveData"));
            Assert.Equal("{\"path\":\"/api/Other\",\"received\":2}", cloud.PostData(url, "{}", "/api/Other"));
            Assert.Equal("{\"status\":\"up\",\"posts\":2}", cloud.GetStatus(url));
        }

        [Fact]
        public void PostDataToADeadPortReturnsTheExceptionText()
        {
            string reply = cloud.PostData("http://127.0.0.1:" + FreePort(), "{}", "/api/LiveData");
            Assert.Contains("HttpRequestException", reply);
        }

        [Fact]
        public void AutorizeUserIsRefusedForAnEscapedUser()
        {
            // For the stub's decoded userID to equal a b&c, the space and ampersand must arrive
            // escaped, and the stub's relaxed encoder writes the & unescaped.
            Assert.Equal("{\"userID\":\"a b&c\",\"licensed\":false}", cloud.AutorizeUser(url, "a b&c", "p w"));
        }

        [Fact]
        public void GetTimeZoneNeedsAUser()
        {
            Assert.Equal("{\"userID\":\"user1\",\"timeZone\":\"" + TimeZoneInfo.Local.Id + "\"}", cloud.GetTimeZone(url, "user1", "secret"));
            // An empty user makes the stub answer 401, and the call is expected to return an empty
            // string.
            Assert.Equal("", cloud.GetTimeZone(url, "", "secret"));
        }

        [Fact]
        public void EncryptDataIsAes128CbcInTheSendLiveDataWrapper()
        {
            // Both expected values are fixed strings, so the same input must always give the same
            // ciphertext.
            Assert.Equal("{ \"SendLiveData\" :'gEBA0SbzDKRJ5IFgLRffzA==' }", cloud.EncryptData("hello"));
            Assert.Equal("{ \"SendLiveData\" :'/I6o9+wVloAWyxKjyYnTqg==' }", cloud.EncryptData("Gr\u00fc\u00dfe"));
        }
    }
}
