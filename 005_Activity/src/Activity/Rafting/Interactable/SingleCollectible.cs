/*
 * A collectible taken with one chosen hand: the other hand's sprite object is destroyed. While
 * either hand trigger is active, the outlines and the remaining hand sprite turn CorrectColor and
 * a collect attempt scores one success; otherwise they turn white and it scores none.
 */
using UnityEngine;

namespace Activity.Rafting.Interactable {
  public class SingleCollectible : CollectibleItem {
    private static readonly int OutlineColor2 = Shader.PropertyToID("_OutlineColor2");
    private SpriteRenderer _handSprite;

    public override void SetTargetHand(global::General.Globals.Side handSide) {
      base.SetTargetHand(handSide);

      if (handSide == global::General.Globals.Side.Left) {
        _handSprite = LeftHand;
        Destroy(RightHand.gameObject);
      }
      else {
        _handSprite = RightHand;
        Destroy(LeftHand.gameObject);
      }
    }

    public override void UpdateHands(bool leftHandTrigger, bool rightHandTrigger) {
      CanCollect = leftHandTrigger | rightHandTrigger;

      Color color = CanCollect ? CorrectColor : Color.white;

      foreach (var r in HighlightRenderers) {
        r.material.SetColor(OutlineColor2, color);
      }

      // Null until SetTargetHand runs, so before that only the outlines change colour.
      if (_handSprite == null) {
        return;
      }

      _handSprite.color = color;
    }

    protected override int GetNumSuccess() {
      if (CanCollect == false) {
        return 0;
      }
      return 1;
    }
  }
}
