/*
 * Pauses between rallies. After 1.2 seconds without an in-game message, and once the opponent
 * animator is idle, it moves to ServeState.
 */
using UnityEngine;

namespace Activity.Pickleball.States
{
   public class BetweenState : PickleballState
   {
      private float _timer;
      private const float DelayTime = 1.2f;
   
      public BetweenState(PickleballController context) : base(context) { }

      public override void In()
      {
         base.In();
         _timer = 0;
      }

      public override void Update()
      {
         base.Update();

         // Returning here keeps the timer frozen while a message shows.
         if (Context.InGameMessageSystem.IsMessageCurrentlyDisplayed)
            return;

         _timer += Time.deltaTime;
         if(_timer >= DelayTime && Context.Opponent.Animator.IsInIdleState())
            Context.PickleballStateMachine.SetState(Context.PickleballStateMachine.ServeState, false);
      }
   }
}
