/*
 * Checks that a slider row shows the node's normalised value on the node's min-to-max scale and
 * sends changes back normalised. It also checks that the icon and map style settings reach the
 * row. The remaining facts reuse the shared Editors checks.
 */
using syvelin.Eden.SceneGraph;
using UnityEngine;
using Xunit;

public class SliderTests
{
    static Slider Node()
    {
        // With min 10 and max 30, the stored 0.25 shows as 10 + 0.25 × 20 = 15.
        Slider node = new Slider { reference = "slider", name = "Dimmer", min = 10, max = 30, step = 1, suffix = "%", value = 0.25f };
        node.icons.Add(new SliderIcon { srcId = "bulb", color = new Color32(1, 2, 3, 4) });
        return node;
    }

    [Fact]
    public void ValueIsShownInMinToMaxAndSentNormalised()
    {
        Slider node = Node();
        using (Home home = new Home(node))
        {
            syvelinIGui3dEveRowSliderProController row = home.Row<syvelinIGui3dEveRowSliderProController>();
            Assert.Equal(15, row.value);
            Assert.Equal("%", row.suffix);

            // A row value of 20 is sent as (20 − 10) / 20 = 0.5 once the slider-up callback runs.
            row.SetValue(20);
            row.onSliderUpCallback(row);
            Assert.Equal(0.5f, node.value);
            Assert.True(row.isFeedbackBarVisible);
            home.Frame();
            Assert.False(row.isFeedbackBarVisible);

            // A reported 0.75 shows as 10 + 0.75 × 20 = 25, and the drawn text joins the name and
            // the suffix.
            home.eve.Report(node, 0.75f);
            home.Frame();
            Assert.Equal(25, row.value);
            Assert.Equal("Dimmer: 25%", row.drawnText);

            msUtility.editMode = EEditMode.Timer;
            Assert.True(row.isTimerMode);
        }
    }

    [Fact]
    public void IconComesFromTheNodeAndMapStyleRaisesTheNumericPad()
    {
        Slider node = Node();
        using (Home home = new Home())
        {
            // The map style flag is set before the node is added and the view refreshed, so the
            // row is built after the flag is on.
            home.eve.scene.isGuiMapStyle = true;
            home.room.AddChild(node);
            home.view.RefreshCurrentNode();
            syvelinGui3dEveRowSliderProController row = home.Row<syvelinGui3dEveRowSliderProController>();
            // The texture comes from the icon's srcId and the colour from its Color32, whose blue
            // byte is 3.
            Assert.Equal("bulb", row.icon.texture.name);
            Assert.Equal(3, row.icon.color.b);
            Assert.Equal(-2f, row.zHeigthNumericPad);
        }
    }

    /// <summary>
    /// A row value of 20 is expected to be stored as the normalised "0.5".
    /// </summary>
    [Fact]
    public void WeekTimer() => Editors.WeekTimer(Node(), row => ((syvelinGui3dEveRowSliderProController)row).SetValue(20), "0.5");

    [Fact]
    public void ForceTimer() => Editors.ForceTimer(Node(), EEditMode.ForceTimer, ELogicDataTunnelPluginType.ForceTimer, EForceTimerRowStyle.StartEndDate, "15", "15");

    [Fact]
    public void TimerCalendar() => Editors.ForceTimer(Node(), EEditMode.TimerCalendar, ELogicDataTunnelPluginType.TimerCalendar, EForceTimerRowStyle.StartDate, "15", "15");

    [Fact]
    public void DecimalPointInACommaCulture() => Editors.DecimalPointInACommaCulture(Node(), "0.5", row => ((syvelinGui3dEveRowSliderProController)row).value, 20, 0.5);

    [Fact]
    public void EditUI() => Editors.EditUI(Node());

    [Fact]
    public void Favorites() => Editors.Favorites(Node(), (node, home) => new sliderMVController((Slider)node, home.eve, msFactory.CreateSlider(node.name), home.view.resources));
}
