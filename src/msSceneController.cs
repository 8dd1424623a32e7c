using System.Collections.Generic;
using System.Linq;
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using syvelin.Eden.SceneGraph.Shared;
using UnityEngine;

/// <summary>
/// The scene view that Unity starts. Given the Eve client, the node to show and the favourites
/// node, it shows one row with its controller for each child of the node.
/// </summary>
public class msSceneController : MonoBehaviour
{
    public IEveClientController eve;
    public Group currentNode;
    public Favorites currentFavoriteNode;
    public syvelin.Unity.ResourcesManager resources = new syvelin.Unity.ResourcesManager();
    public List<IBaseMVController> controllers = new List<IBaseMVController>();

    void Start()
    {
        msScreen.Init(EMsScreenOrientation.AutoRotation, false);
        msUtility.SetLogicDataTunnelManager(new LogicDataTunnelManager(eve, currentNode.scene.logicDataTunnel));
        RefreshCurrentNode();
    }

    void Update()
    {
        foreach (IBaseMVController controller in controllers)
            controller.UpdatePresentation();
    }

    /// <summary>
    /// Destroys the controllers and their rows, then builds them again from the node's children.
    /// </summary>
    public void RefreshCurrentNode()
    {
        foreach (IBaseMVController controller in controllers)
        {
            GameObject row = controller.baseGfx.item.gameObject;
            controller.Destroy();
            Destroy(row);
        }
        controllers.Clear();

        foreach (Base child in currentNode.children)
        {
            IBaseMVController controller = CreateController(child);
            if (controller != null)
                controllers.Add(controller);
        }
    }

    /// <summary>
    /// A thermostat is shown with the tuner row. Nodes of other kinds get no row.
    /// </summary>
    IBaseMVController CreateController(Base node)
    {
        switch (node)
        {
            case Lock lockNode: return new lockMVController(lockNode, eve, msFactory.CreateLock(node.name), this);
            case Pulse pulse: return new pulseMVController(pulse, eve, msFactory.CreatePulse(node.name), this);
            case Seeker seeker: return new seekerMVController(seeker, eve, msFactory.CreateSeeker(node.name), this);
            case Shutter shutter: return new shutterMVController(shutter, eve, msFactory.CreateShutter(node.name), this);
            case Slider slider: return new sliderMVController(slider, eve, msFactory.CreateSlider(node.name), resources, this);
            case Switch switchNode: return new switchMVController(switchNode, eve, msFactory.CreateSwitch(node.name), this);
            case Thermostat thermostat: return new thermostatMVController(thermostat, eve, msFactory.CreateTuner(node.name), this);
            case Tuner tuner: return new tunerMVController(tuner, eve, msFactory.CreateTuner(node.name), this);
            case TimeInterval timeInterval: return new timeIntervalMVController(timeInterval, eve, msFactory.CreateTimeInterval(node.name), this);
            default: return null;
        }
    }

    public void AddFavoriteToCurrentNode(Base node)
    {
        if (!currentFavoriteNode.favoriteList.Any(x => x.reference == node.reference))
            currentFavoriteNode.favoriteList.Add(node);
    }
}
