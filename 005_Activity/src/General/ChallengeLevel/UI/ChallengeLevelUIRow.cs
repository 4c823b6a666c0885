/*
 * Lays out level bubbles at offsets -3 to +3 around the selected level and animates the row one
 * step either way. Setup records the authored right-hand positions, mirrors them for the left side
 * and gives each bubble a level and state. The move methods slide every bubble one slot and shift
 * the selected index. The fade method shows or hides the neighbours around whichever bubble is
 * selected.
 */
using System.Collections.Generic;
using UnityEngine;

namespace General.ChallengeLevel.UI
{
    public class ChallengeLevelUIRow : MonoBehaviour
    {
        [SerializeField] private List<ChallengeLevelUIDisplay> _displays = new List<ChallengeLevelUIDisplay>();
        /// <summary>
        /// Index of the selected bubble in _displays. Starting at 3 puts offsets -3 to +3 on
        /// indices 0 to 6, so the list needs at least seven entries.
        /// </summary>
        private int _currentSelectedIndex = 3;
        
        /// <summary>
        /// Authored anchored positions of the bubbles one, two and three slots right of centre,
        /// captured in Setup. The centre slot is taken as the origin, and left-hand slots mirror
        /// these across x.
        /// </summary>
        private Vector2 _oneUpPos;
        private Vector2 _twoUpPos;
        private Vector2 _threeUpPos;
        private const float CenterScale = 1;
        private const float OneOffScale = .75F;
        private const float TwoOffScale = .5F;
        private const float ThreeOffScale = .25F;

        private Vector2 OneLessPos => new Vector2(-_oneUpPos.x, _oneUpPos.y);
        private Vector2 TwoLessPos => new Vector2(-_twoUpPos.x, _twoUpPos.y);
        private Vector2 ThreeLessPos => new Vector2(-_threeUpPos.x, _threeUpPos.y);

        private ChallengeLevelUIDisplay GetDisplay(int offset)
        {
            return _displays[_currentSelectedIndex + offset];
        }

        public void Setup(Jaltador.Serializable.ChallengeLevelContainer challengeLevel)
        {
            int selectedLevel = challengeLevel.GetSelectedDifficulty(GlobalBehaviours.Global.UserSettings.LoggedInUser.Type);
            int maxUnlockedLevel = challengeLevel.MaxUnlockedDifficulty;
            _oneUpPos = GetDisplay(1).RectTransform.anchoredPosition; 
            _twoUpPos = GetDisplay(2).RectTransform.anchoredPosition; 
            _threeUpPos = GetDisplay(3).RectTransform.anchoredPosition;

            GetDisplay(0).SetUp(selectedLevel, LevelDisplayState.Selected);
            GetDisplay(-1).SetUp(selectedLevel - 1, GetStateForOffsetDisplay(selectedLevel, maxUnlockedLevel, -1));
            GetDisplay(-2).SetUp(selectedLevel - 2, GetStateForOffsetDisplay(selectedLevel, maxUnlockedLevel, -2));
            GetDisplay(-3).SetUp(selectedLevel - 3, GetStateForOffsetDisplay(selectedLevel, maxUnlockedLevel, -3));
            GetDisplay(1).SetUp(selectedLevel + 1, GetStateForOffsetDisplay(selectedLevel, maxUnlockedLevel, 1));
            GetDisplay(2).SetUp(selectedLevel + 2, GetStateForOffsetDisplay(selectedLevel, maxUnlockedLevel, 2));
            GetDisplay(3).SetUp(selectedLevel + 3, GetStateForOffsetDisplay(selectedLevel, maxUnlockedLevel, 3));
            SetExtraDisplaysVisible(false, 0F);
        }

        /// <summary>
        /// With level 9 selected and 9 the highest unlocked: offset -1 gives 8, which is Normal; +1
        /// gives 10, which is Locked; +2 gives 11, which is Disabled, as is anything below 1.
        /// </summary>
        private LevelDisplayState GetStateForOffsetDisplay(int currentLevel, int maxUnlockedLevel, int offset)
        {
            int lvl = currentLevel + offset;
            if (lvl is < 1 or > 10)
            {
                return LevelDisplayState.Disabled;
            }
            if (lvl <= maxUnlockedLevel)
            {
                return LevelDisplayState.Normal;
            }
            return  LevelDisplayState.Locked;
        }
        
        /// <summary>
        /// Slides every bubble one slot toward positive x, so the lower level at -1 lands in the
        /// centre at full size. The bubble at +2 fades out at the far slot, and the one at -3 comes
        /// in at half alpha.
        /// </summary>
        public void MoveRowUp(float duration)
        {
            GetDisplay(2).MoveScaleFade(_threeUpPos, 0F, ThreeOffScale, duration);
            GetDisplay(1).MoveScaleFade(_twoUpPos, TwoOffScale, TwoOffScale, duration);
            GetDisplay(0).MoveScaleFade(_oneUpPos, CenterScale, OneOffScale, duration);
            GetDisplay(-1).MoveScaleFade(Vector2.zero, CenterScale, CenterScale, duration);
            GetDisplay(-2).MoveScaleFade(OneLessPos, CenterScale, OneOffScale, duration);
            GetDisplay(-3).MoveScaleFade(TwoLessPos, TwoOffScale, TwoOffScale, duration);
            
            // The old centre is set to Normal before the index moves, and the bubble that is the
            // centre after the decrement becomes Selected.
            GetDisplay(0).ChangeStates(LevelDisplayState.Normal, duration);
            
            //Move the current selection index to the next item
            _currentSelectedIndex--;
            GetDisplay(0).ChangeStates(LevelDisplayState.Selected, duration);
        }

        public void MoveRowDown(float duration, out bool newLevelUnlocked)
        {
            GetDisplay(3).MoveScaleFade(_twoUpPos, TwoOffScale, TwoOffScale, duration);
            GetDisplay(2).MoveScaleFade(_oneUpPos, CenterScale, OneOffScale, duration);
            GetDisplay(1).MoveScaleFade(Vector2.zero, CenterScale, CenterScale, duration);
            GetDisplay(0).MoveScaleFade(OneLessPos, CenterScale, OneOffScale, duration);
            GetDisplay(-1).MoveScaleFade(TwoLessPos, TwoOffScale, TwoOffScale, duration);
            GetDisplay(-2).MoveScaleFade(ThreeLessPos, 0F, ThreeOffScale, duration);
            
            GetDisplay(0).ChangeStates(LevelDisplayState.Normal, duration);
            
            //Move the current selection index to the next item
            _currentSelectedIndex++;
            ChallengeLevelUIDisplay display = GetDisplay(0);
            // Read before ChangeStates overwrites it. With 5 selected and 5 the highest unlocked,
            // the +1 bubble (level 6) is Locked, so it turns NewlyUnlocked and the flag is true.
            newLevelUnlocked = display.CurrentState == LevelDisplayState.Locked;
            display.ChangeStates(newLevelUnlocked ? LevelDisplayState.NewlyUnlocked : LevelDisplayState.Selected, duration);
        }

        /// <summary>
        /// Hiding fades every bubble except the selected one. Showing touches only the two bubbles
        /// on each side: the nearer ones go to full alpha and the outer ones to half, and the ±3
        /// bubbles are left as they are.
        /// </summary>
        public void SetExtraDisplaysVisible(bool visible, float duration)
        {
            if (!visible)
            {
                for (int i = 0; i < _displays.Count; i++)
                {
                    if (i == _currentSelectedIndex) { continue; }
                    _displays[i].SetOverallFade(0F, duration);
                }
                return;
            }
            //0 is selected, display the two on each side
            GetDisplay(1).SetOverallFade(CenterScale, duration);
            GetDisplay(2).SetOverallFade(TwoOffScale, duration);
            GetDisplay(-1).SetOverallFade(CenterScale, duration);
            GetDisplay(-2).SetOverallFade(TwoOffScale, duration);
        }
    }
}
