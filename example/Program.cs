// Does Unity's part and no more: builds a home in the Eve stand-in, puts the app's behaviours on a
// GameObject, runs a few frames and prints each row as the GUI stand-in holds it.
using System;
using syvelin.Eden;
using syvelin.Eden.SceneGraph;
using syvelin.Eden.SceneGraph.Shared;
using UnityEngine;

GameObject app = new GameObject("app");
app.AddComponent<msScreenUpdater>();
EveClient eve = app.AddComponent<EveClient>();

// Adding the room to eve.scene makes room.scene resolve to that scene. The view's Start reads
// currentNode.scene.logicDataTunnel, which would fail for a group that is not attached.
Group room = new Group { reference = "room", name = "Living room" };
eve.scene.AddChild(room);
room.AddChild(new Lock { reference = "lock", name = "Front door", password = "1234", value = 1 });
room.AddChild(new Pulse { reference = "pulse", name = "Gate" });
room.AddChild(new Seeker { reference = "seeker", name = "Radio", value = ESeekerValue.NextPlay });
room.AddChild(new Shutter { reference = "shutter", name = "Blind", value = EShutterValue.Open });
Slider slider = new Slider { reference = "slider", name = "Dimmer", min = 0, max = 100, step = 1, suffix = "%", value = 0.25f };
slider.icons.Add(new SliderIcon { srcId = "bulb" });
room.AddChild(slider);
room.AddChild(new Switch { reference = "switch", name = "Lamp", value = 1 });
// No row kind exists for thermostats, so the view shows this node with a tuner row.
room.AddChild(new Thermostat { reference = "thermostat", name = "Heating", min = 5, max = 30, step = 0.5f, value = 21.37f });
room.AddChild(new Tuner { reference = "tuner", name = "Volume", min = 0, max = 10, step = 1, value = 4 });
room.AddChild(new TimeInterval { reference = "interval", name = "Watering", value = "{\"start\":\"06:00:00\",\"end\":\"06:30:00\"}" });

// The view's Start runs on the first frame, not inside AddComponent, so the fields set below are
// in place when Start reads them.
msSceneController view = app.AddComponent<msSceneController>();
view.eve = eve;
view.currentNode = room;
view.currentFavoriteNode = new Favorites { reference = "favorites", name = "Favourites" };

// The first frame builds the rows. The client answers each dispatch on its next Update, so the
// later frames deliver those answers.
for (int frame = 0; frame < 3; frame++)
    UnityEngine.Object.RunFrame();

foreach (IBaseMVController controller in view.controllers)
    Console.WriteLine(controller.baseGfx.drawnText);
