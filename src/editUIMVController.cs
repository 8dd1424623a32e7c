using System;

/// <summary>
/// The edit state of one row in EditUI mode: the row shows its confirm action bar, and confirming
/// there asks for the node's removal through onRemoveClicked.
/// </summary>
public class editUIMVController
{
    public Action<editUIMVController> onRemoveClicked;

    public editUIMVController(syvelin.Eden.SceneGraph.Base node, syvelinIGui3dBaseController gfx, bool removable)
    {
        gfx.baseItemRow.isConfirmActionBarVisible = true;
        if (removable)
            gfx.baseItemRow.onConfirmActionCallback = () =>
            {
                if (onRemoveClicked != null)
                    onRemoveClicked(this);
            };
    }
}
