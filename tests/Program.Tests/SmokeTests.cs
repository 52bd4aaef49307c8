using Xunit;
namespace Program.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Resources_are_read()
        {
            var cloud = new RalbeRex.CloudBridge();
            Assert.StartsWith("http://127.0.0.1", cloud.m_client.BaseUrl.ToString());
        }
    }
}
