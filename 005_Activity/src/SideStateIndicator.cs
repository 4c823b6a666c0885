/*
 * Shows whether the left, right or both sides are passable by fading indicator images to a pass or
 * blocked colour.
 */
using UnityEngine;
using Vectrosity;
using DG.Tweening;

public class SideStateIndicator : General.ValvotixMonoBehaviour
{
    [SerializeField] UnityEngine.UI.Image _leftIndicator;
    [SerializeField] UnityEngine.UI.Image _rightIndicator;
    [SerializeField] Color _passColor = Color.green;
    [SerializeField] Color _blockedCOlor = Color.red;
    readonly float _colorFadeTime = 0.2f;
    
    public void SetState(General.Globals.Side side, bool passable)
    {
        // A side value with no case here leaves both images as they are.
        switch (side)
        {
            case General.Globals.Side.Right:
                // CrossFadeColor tints the CanvasRenderer over 0.2 s, ignoring time scale and
                // including alpha, and leaves the Image's own colour untouched.
                _rightIndicator.CrossFadeColor((passable)?_passColor:_blockedCOlor,_colorFadeTime,true,true);
                break;
            case General.Globals.Side.Left:
                _leftIndicator.CrossFadeColor((passable)?_passColor:_blockedCOlor,_colorFadeTime,true,true);
                break;
            case General.Globals.Side.Both:
                _leftIndicator.CrossFadeColor((passable)?_passColor:_blockedCOlor,_colorFadeTime,true,true);
                _rightIndicator.CrossFadeColor((passable)?_passColor:_blockedCOlor,_colorFadeTime,true,true);
                break;
        }
    }
}
