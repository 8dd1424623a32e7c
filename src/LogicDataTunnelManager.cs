using syvelin.Eden;
using syvelin.Eden.SceneGraph;

/// <summary>
/// Sends tunnel messages: the message's JSON goes into the scene's tunnel node, which the Eve
/// client then dispatches. Replies come back through the tunnel's onValueChangeCallback.
/// </summary>
public class LogicDataTunnelManager
{
    private IEveClientController _eve;
    private LogicDataTunnel _tunnel;

    public LogicDataTunnelManager(IEveClientController eve, LogicDataTunnel tunnel)
    {
        _eve = eve;
        _tunnel = tunnel;
    }

    public void SendMessage(LogicDataTunnelProtocol message)
    {
        _tunnel.SetValue(message.ToJson());
        _eve.DispatchNodeValue(_tunnel);
    }
}
