/*
 * Runs a rally. While active it listens for the ball's miss event and scores the point. It tracks
 * the player's consecutive points for a celebration, then either finishes the activity or moves to
 * BetweenState.
 */
using UnityEngine;

namespace Activity.Pickleball.States
{
   public class VolleyState : PickleballState
   {
      private BallTargeting _lastScorer;
      private int _scoresInARow;

      public VolleyState(PickleballController context) : base(context) { }

      public override void In()
      {
         base.In();
         // Paired with the removal in Out, so the handler is attached only while this state is
         // active.
         Context.Ball.OnBallMissed += ScoreBallEndVolley;
      }

      public override void Update()
      {
         base.Update();
         Context.Opponent.ReactToBall();
      }

      public override void Out()
      {
         base.Out();
         Context.Ball.OnBallMissed -= ScoreBallEndVolley;
      }

      private void ScoreBallEndVolley(BallTargeting target)
      {
         // A miss with target Opponent is the player's point. The streak counts player points
         // only: P, P, P celebrates and resets to 0, while P, P, O, P leaves it at 1.
         if (target == BallTargeting.Opponent)
         {
            Context.OnPointScored();
            if (_lastScorer != BallTargeting.Player)
               _scoresInARow = 0;
            _lastScorer = BallTargeting.Player;
            _scoresInARow++;

            //if 3 times in a row, celebrate
            if (_scoresInARow == 3)
            {
               Context.Player.Animator.PlayCelebrate();
               Context.Opponent.Animator.PlaySad();
               _scoresInARow = 0;
               Context.SoundController.PlayBiggerClap();
            }
            else
            {
               Context.SoundController.PlayClap();
            }
         }
         else
         {
            Context.OnPlayerMissed();
            if (_lastScorer != BallTargeting.Opponent)
               _scoresInARow = 0;
            _lastScorer = BallTargeting.Opponent;
         }

         // Checked after scoring, so the final point counts. With no ActivityTimer the comparison
         // is false and play continues.
         if (Context.ActivityTimer?.GetPercentTimeCompleted >= 1)
         {
            Context.FinishActivity();
            return;
         }
         
         Context.PickleballStateMachine.SetState(Context.PickleballStateMachine.BetweenState, false);
      }
   }
}
