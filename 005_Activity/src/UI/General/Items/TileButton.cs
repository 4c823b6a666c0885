using UnityEngine.UI;

namespace UI.General.Items
{
    /// <summary>
    /// The whole face of a selection tile as one button; pressing anywhere on the tile clicks it.
    /// </summary>
    public class TileButton : Button
    {
    }
}
