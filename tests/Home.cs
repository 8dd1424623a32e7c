using System;
using System.Collections.Generic;
using System.Linq;
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using UnityEngine;
using Xunit;

// The app keeps its edit mode, screen and frame loop in static state, as Unity does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A home in the Eve stand-in, shown by msSceneController as the example starts it, and the
/// user's and the home controller's gestures on it.
/// </summary>
public class Home : IDisposable
{
    public GameObject app = new GameObject("app");
    public EveClient eve;
    public Group room = new Group { reference = "room", name = "Room" };
    public Favorites favorites = new Favorites { reference = "favorites" };
    public msSceneController view;

    public Home(params Base[] nodes)
    {
        msUtility.editMode = EEditMode.Normal;
        eve = app.AddComponent<EveClient>();
        eve.scene.AddChild(room);
        foreach (Base node in nodes)
            room.AddChild(node);
        view = app.AddComponent<msSceneController>();
        view.eve = eve;
        view.currentNode = room;
        view.currentFavoriteNode = favorites;
        Frame();
    }

    public void Frame()
    {
        UnityEngine.Object.RunFrame();
    }

    public T Row<T>(int index = 0)
    {
        return (T)view.controllers[index].baseGfx;
    }

    /// <summary>The user picks an edit mode and clicks the first row.</summary>
    public void Click(EEditMode mode)
    {
        msUtility.editMode = mode;
        view.controllers[0].baseGfx.onClickComponentCallback();
    }

    public static T Panel<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectsOfType<T>().SingleOrDefault();
    }

    /// <summary>The last message the app sent through the tunnel.</summary>
    public LogicDataTunnelProtocol Sent()
    {
        return LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(eve.scene.logicDataTunnel.json, LogicDataTunnelProtocol.EVELogicID);
    }

    public void Send(ELogicDataTunnelPluginType plugin, string component, string key, string value)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string> { { key, value } };
        msUtility.logicDataTunnelManager().SendMessage(new LogicDataTunnelProtocol(plugin, ELogicDataTunnelCommandType.Request,
            msUtility.InstanceID(), LogicDataTunnelProtocol.EVELogicID, component, parameters));
    }

    public void Dispose()
    {
        foreach (IBaseMVController controller in view.controllers)
            controller.Destroy();
        UnityEngine.Object.Destroy(app);
    }
}
