/*
 * A UI button that toggles between two test modes: "L" enables the player controller's lock and
 * "NL" disables it, with the label updated to match. Awake applies the lock mode before wiring the
 * click handler, so the player starts locked.
 */
using System;
using General;
using General.Attributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.Pickleball {
  public class InputTestAvatarLockButton : ValvotixMonoBehaviour {
    private enum Mode {
      Test1_Lock,
      Test2_NoLock
    }

    [GetComponent] private Button _button;
    [SerializeField] private TMP_Text _text;
    [SerializeField] private PickleballPlayerController _player;

    private Mode _mode;

    protected override void Awake() {
      base.Awake();
      SetMode(Mode.Test1_Lock);

      _button.onClick.AddListener(OnClick);
    }

    private void OnClick() {
      switch (_mode) {
        case Mode.Test1_Lock:
          SetMode(Mode.Test2_NoLock);
          break;
        case Mode.Test2_NoLock:
          SetMode(Mode.Test1_Lock);
          break;
        default:
          // Reached only if _mode holds a value other than the two named modes.
          throw new ArgumentOutOfRangeException();
      }
    }

    private void SetMode(Mode mode) {
      _mode = mode;
      _text.text = GetText(mode);
      _player.LockEnabled = mode == Mode.Test1_Lock;
    }

    private string GetText(Mode mode) {
      return mode switch {
        Mode.Test1_Lock => "L",
        Mode.Test2_NoLock => "NL",
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, null)
      };
    }
  }
}
