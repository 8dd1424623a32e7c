/*
 * Builds a room with one node of each kind and checks the rows the scene view makes for it, their
 * drawn text and the rebuild after a child is removed.
 */
using System;
using System.Linq;
using syvelin.Eden.SceneGraph;
using syvelin.Eden.SceneGraph.Shared;
using Xunit;

public class SceneViewTests
{
    [Fact]
    public void ShowsOneRowPerChildAndRebuildsAfterARemoval()
    {
        Switch lamp = new Switch { reference = "lamp", name = "Lamp", value = 1 };
        Slider dimmer = new Slider { reference = "dimmer", min = 0, max = 10 };
        dimmer.icons.Add(new SliderIcon());
        using (Home home = new Home(new Lock { reference = "door", password = "1234" }, new Pulse(), new Seeker(), new Shutter(), dimmer, lamp,
                                    new Thermostat { step = 1 }, new Tuner { step = 1 }, new TimeInterval(), new Info()))
        {
            // Ten children give nine controllers in child order: the Info node gets no row.
            Assert.Equal(new[] { typeof(lockMVController), typeof(pulseMVController), typeof(seekerMVController), typeof(shutterMVController),
                                 typeof(sliderMVController), typeof(switchMVController), typeof(thermostatMVController), typeof(tunerMVController),
                                 typeof(timeIntervalMVController) }, home.view.controllers.Select(c => c.GetType()));
            // Index 6 is the thermostat, whose row uses the tuner row.
            Assert.IsType<syvelinGui3dEveRowTunerProController>(home.view.controllers[6].baseGfx);
            Assert.Equal("Lamp: 1", home.view.controllers[5].baseGfx.drawnText);

            // Eve's report redraws the lamp's text only after a frame.
            home.eve.Report(lamp, 0);
            home.Frame();
            Assert.Equal("Lamp: 0", home.view.controllers[5].baseGfx.drawnText);

            home.room.RemoveChild(lamp);
            // After RefreshCurrentNode rebuilds the list, eight rows remain and none refers to the
            // lamp.
            home.view.RefreshCurrentNode();
            Assert.Equal(8, home.view.controllers.Count);
            Assert.DoesNotContain("lamp", home.view.controllers.Select(c => c.referenceID));
        }
    }
}
