using syvelin.Eden.SceneGraph;
using Xunit;

public class LockTests
{
    static Lock Node()
    {
        return new Lock { reference = "lock", name = "Door", password = "1234", value = 1 };
    }

    [Fact]
    public void ValueGoesToTheControllerAndComesBack()
    {
        Lock node = Node();
        using (Home home = new Home(node))
        {
            syvelinIGui3dEveRowLockProController row = home.Row<syvelinIGui3dEveRowLockProController>();
            Assert.True(row.GetValue());
            Assert.Equal("Door", row.text.text);
            // The row holds what msUtility.CalculateMD5Hash gives for the password, not the
            // password itself.
            Assert.Equal(msUtility.CalculateMD5Hash("1234"), row.password);

            row.SetValue(false);
            // The change callback writes 0 to the node and shows the feedback bar, which the next
            // frame clears.
            row.onValueChangeCallback(row);
            Assert.Equal(0, node.value);
            Assert.True(row.isFeedbackBarVisible);
            home.Frame();
            Assert.False(row.isFeedbackBarVisible);

            // Eve's report, applied on the next frame, sets the row back and clears the node's
            // waiting flag.
            home.eve.Report(node, 1);
            home.Frame();
            Assert.True(row.GetValue());
            Assert.False(node.isWaitingResponse);

            msUtility.editMode = EEditMode.Timer;
            Assert.True(row.isTimerMode);
        }
    }

    [Fact]
    public void WeekTimer() => Editors.WeekTimer(Node(), row => ((syvelinGui3dEveRowLockProController)row).SetValue(false), "0");

    [Fact]
    public void ForceTimer() => Editors.ForceTimer(Node(), EEditMode.ForceTimer, ELogicDataTunnelPluginType.ForceTimer, EForceTimerRowStyle.StartEndDate, "1", "1");

    [Fact]
    public void TimerCalendar() => Editors.ForceTimer(Node(), EEditMode.TimerCalendar, ELogicDataTunnelPluginType.TimerCalendar, EForceTimerRowStyle.StartDate, "1", "1");

    [Fact]
    public void EditUI() => Editors.EditUI(Node());

    [Fact]
    public void Favorites() => Editors.Favorites(Node(), (node, home) => new lockMVController((Lock)node, home.eve, msFactory.CreateLock(node.name)));

    [Fact]
    public void PasswordComesFromTheInfoNodeOrFallsBackTo0000()
    {
        // The info node's value becomes the password as it stands, unhashed; with the request
        // Unknown the row asks always.
        Info info = new Info { reference = "code", value = "5f4dcc3b" };
        Lock dynamic = Node();
        dynamic.dynamicPassword = new DynamicPassword { infoValue = info };
        dynamic.passwordRequest = ELockPasswordRequest.Unknown;
        Info later = new Info { reference = "later" };
        // While its info node has no value this row falls back to the hash of "0000", asking on
        // deactivation.
        Lock fallback = new Lock { reference = "fallback", dynamicPassword = new DynamicPassword { infoValue = later }, passwordRequest = ELockPasswordRequest.Deactivation };
        using (Home home = new Home(dynamic, fallback))
        {
            syvelinIGui3dEveRowLockProController row = home.Row<syvelinIGui3dEveRowLockProController>();
            Assert.Equal("5f4dcc3b", row.password);
            Assert.Equal(ELockRequestPasswordMode.Always, row.passwordMode);
            // Later info reports replace the password once a frame has run.
            home.eve.Report(info, "e10adc39");
            home.Frame();
            Assert.Equal("e10adc39", row.password);

            syvelinIGui3dEveRowLockProController fallbackRow = home.Row<syvelinIGui3dEveRowLockProController>(1);
            Assert.Equal(msUtility.CalculateMD5Hash("0000"), fallbackRow.password);
            Assert.Equal(ELockRequestPasswordMode.Deactivation, fallbackRow.passwordMode);
            home.eve.Report(later, "c33367");
            home.Frame();
            Assert.Equal("c33367", fallbackRow.password);
        }
    }
}
