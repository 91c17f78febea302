using com.adobe.eacp.connectors.cqconnector;
using Xunit;

namespace CQConnector.Tests;

public class SessionTests
{
    [Fact]
    public void LogsInWithPasswordAndRefusesWrongOne()
    {
        using var server = TestEnv.StartServer();
        var cq = new CQConnectorInterface();
        string url = server.BaseUrl + "/crx/server", area = TestEnv.Folder("j1");
        Assert.True(cq.CreateCRXSession("j1", url, "admin", "admin", "crx.default", area, "1", "NO", false, false, false, false));
        Assert.False(cq.CreateCRXSession("j1bad", url, "admin", "wrong", "crx.default", area, "1", "NO", false, false, false, false));
    }
}
