/// <summary>
/// What every row controller offers the scene view: its node, its row and the Eve client, and the
/// calls that refresh and release it.
/// </summary>
public interface IBaseMVController
{
    syvelin.Eden.IEveClientController Eve { get; }
    syvelinIGui3dBaseController baseGfx { get; }
    string referenceID { get; }
    syvelin.Eden.SceneGraph.Base nodeBase { get; }

    void Destroy();
    void UpdatePresentation();
}
