using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CloudServer;
using Xunit;

namespace Program.Tests.RalbeRexTests
{
    // Starts the cloud stand-in on a free loopback port with a temp data folder, and a CloudBridge pointed at it.
    public sealed class CloudStandIn : IDisposable
    {
        public const string User = "presenter@example.com";
        public const string Password = "s3cret";

        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "CloudStandIn-" + Guid.NewGuid().ToString("N"));
        public readonly RalbeRex.CloudBridge Cloud = new RalbeRex.CloudBridge();
        private readonly CloudService m_service;

        public string Prefix => m_service.Prefix;

        public CloudStandIn()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_service = new CloudService(new[] { "--port", port.ToString(), "--user", User, "--password", Password, "--data", DataFolder });
            m_service.Start();
            Cloud.SetApiPrefix(m_service.Prefix);
        }

        public RalbeRex.LoginResult Login(string password)
        {
            RalbeRex.LoginResult result = new RalbeRex.LoginResult();
            string chatServer = null, chatToken = null;
            Assert.True(Cloud.Login("uuid-1", User, password, ref result, ref chatServer, ref chatToken, "", ""));
            return result;
        }

        public void Dispose()
        {
            m_service.Stop();
            Directory.Delete(DataFolder, true);
        }
    }
}
