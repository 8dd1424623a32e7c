// Stand-in for the maker's Eve client (syvelin.Eden, not rebuilt here). It plays the home
// controller, a server that commands the devices: it holds the home's scene graph, and answers
// what the app dispatches on its next frame, never inside the call, as the devices would.
// Plug-in data sent through the scene's logic data tunnel is kept and given back on request.
using System;
using System.Collections.Generic;
using System.Text;
using syvelin.Eden.SceneGraph;
using UnityEngine;

namespace syvelin.Eden
{
    public interface IEveClientController
    {
        void DispatchNodeValue(Base node);
        void DispatchTimer(SceneWeekTimer timer);
    }

    public class EveClient : MonoBehaviour, IEveClientController
    {
        public Scene scene = new Scene();

        List<Action> answers = new List<Action>();
        /// <summary>What "set" and "days_set" sent: per plug-in, and per component for calendar days.</summary>
        Dictionary<string, string> data = new Dictionary<string, string>();

        public void DispatchNodeValue(Base node)
        {
            LogicDataTunnel tunnel = node as LogicDataTunnel;
            if (tunnel != null)
                Receive(tunnel, LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(tunnel.json, LogicDataTunnelProtocol.EVELogicID));
            else
                Report(node, node.state);
        }

        public void DispatchTimer(SceneWeekTimer timer)
        {
            SceneWeekTimer copy = new SceneWeekTimer(timer);
            answers.Add(() => copy.node.ReportTimer(copy));
        }

        /// <summary>A device reports a value: the answer to a dispatch, or a change of its own.</summary>
        public void Report(Base node, object value)
        {
            answers.Add(() => node.Report(value));
        }

        void Receive(LogicDataTunnel tunnel, LogicDataTunnelProtocol request)
        {
            if (request == null)
                return;
            string key = request.plugin == ELogicDataTunnelPluginType.Timer ? "Timer/" + request.componentReference : request.plugin.ToString();
            foreach (KeyValuePair<string, string> parameter in request.parameters)
            {
                if (parameter.Key.EndsWith("set"))
                    data[key] = parameter.Value;
                else if (parameter.Key.EndsWith("get"))
                {
                    string payload;
                    if (!data.TryGetValue(key, out payload))
                        payload = "[]";
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add(parameter.Key, Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)));
                    string reply = new LogicDataTunnelProtocol(request.plugin, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID,
                                                               request.sourceID, request.componentReference, parameters).ToJson();
                    answers.Add(() => tunnel.Report(reply));
                }
            }
        }

        void Update()
        {
            Action[] now = answers.ToArray();
            answers.Clear();
            foreach (Action answer in now)
                answer();
        }
    }
}
