// Stand-in for the maker's scene-graph client library (syvelin.Eden, not rebuilt here): the node
// every device of the home derives from. A node keeps its value, flags and week timers, and raises
// its callbacks as the home controller's client does: a local change with EChanger.Model, a change
// that came from the controller with EChanger.Gui.
using System;
using System.Collections.Generic;
using System.Linq;

namespace syvelin.Eden.SceneGraph
{
    public enum EChanger
    {
        Model,
        Gui,
        Dispatch,
        Scene = Gui,
        Automation = Gui,
        Init = Gui,
        SelfRelated = Gui,
        View = Gui,
        Node = Gui,
        Controller = Gui,
        Logic = Gui
    }

    public enum EComponentGuiViewMode
    {
        Normal,
        Hidden,
        KeepOpened
    }

    public class Base
    {
        public string reference;
        public string name;
        public bool isHide;
        public bool isDisable;
        public bool isBlinking;
        public bool boldText;
        public EComponentGuiViewMode viewMode;
        public bool isWaitingResponse;
        public Group parent;

        public Action<Base> onGuiBehaviourChangeCallback;
        public Action<Base, EChanger> onValueChangeCallback;
        public Action<Base, SceneWeekTimer, EChanger> onTimerChangeCallback;

        /// <summary>The node's value, typed by each kind of node.</summary>
        internal object state;
        SceneWeekTimerCollection timers = new SceneWeekTimerCollection();
        HashSet<string> waitingTimers = new HashSet<string>();

        /// <summary>The scene is the root of the graph the node hangs in.</summary>
        public Scene scene
        {
            get { return parent != null ? parent.scene : this as Scene; }
        }

        /// <summary>A node is timed while one of its week timers holds an enabled event.</summary>
        public bool isTimed
        {
            get { return timers.Any(week => week.events.Any(e => (e.daysMask & 0x80) != 0)); }
        }

        public void ComputeGuiBehaviour()
        {
            if (onGuiBehaviourChangeCallback != null)
                onGuiBehaviourChangeCallback(this);
        }

        /// <summary>A local change: the node waits for the controller's answer.</summary>
        protected void Change(object value)
        {
            state = value;
            isWaitingResponse = true;
            Raise(EChanger.Model);
        }

        /// <summary>The value the controller reports, which ends any wait.</summary>
        public void Report(object value)
        {
            state = value;
            isWaitingResponse = false;
            Raise(EChanger.Gui);
        }

        void Raise(EChanger changer)
        {
            if (onValueChangeCallback != null)
                onValueChangeCallback(this, changer);
        }

        public SceneWeekTimerCollection GetTimers()
        {
            return timers;
        }

        public bool IsWaitingTimerResponse(SceneWeekTimer timer)
        {
            return waitingTimers.Contains(timer.name);
        }

        /// <summary>Stores a copy of the week and waits for the controller to confirm it.</summary>
        public void SetTimer(SceneWeekTimer timer)
        {
            timers.Put(new SceneWeekTimer(timer));
            waitingTimers.Add(timer.name);
            RaiseTimer(timer, EChanger.Model);
        }

        /// <summary>The controller's copy of a week replaces the node's.</summary>
        public void ReportTimer(SceneWeekTimer timer)
        {
            timers.Put(timer);
            waitingTimers.Remove(timer.name);
            RaiseTimer(timer, EChanger.Gui);
        }

        void RaiseTimer(SceneWeekTimer timer, EChanger changer)
        {
            if (onTimerChangeCallback != null)
                onTimerChangeCallback(this, timer, changer);
        }
    }

    /// <summary>A node whose value is of type T.</summary>
    public class ValueNode<T> : Base
    {
        public ValueNode()
        {
            state = default(T);
        }

        public T value
        {
            get { return (T)state; }
            set { state = value; }
        }

        public void SetValue(T value)
        {
            Change(value);
        }
    }

    /// <summary>A node that holds other nodes: a room, or the scene itself.</summary>
    public class Group : Base
    {
        public List<Base> children = new List<Base>();

        public void AddChild(Base child)
        {
            child.parent = this;
            children.Add(child);
        }

        public void RemoveChild(Base child)
        {
            children.Remove(child);
            child.parent = null;
        }
    }

    /// <summary>The root of a home's graph, with the tunnel that carries plug-in data.</summary>
    public class Scene : Group
    {
        public bool isGuiMapStyle;
        public LogicDataTunnel logicDataTunnel = new LogicDataTunnel();

        public Scene()
        {
            logicDataTunnel.parent = this;
        }
    }

    /// <summary>The tunnel's value is the last message sent or received, as JSON.</summary>
    public class LogicDataTunnel : ValueNode<string>
    {
        public string json
        {
            get { return value; }
        }
    }

    public class Favorites : Base
    {
        public List<Base> favoriteList = new List<Base>();
    }
}
