/*
 * Runs a serve. On entry the opponent walks to a serve position and readies on the current side
 * once there. 0.8 seconds later the ball is served and play moves to VolleyState.
 */
using General;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.Pickleball.States
{
   public class ServeState : PickleballState
   {
      /// <summary>
      /// Kept across entries, so serves alternate Left, Right, Left.
      /// </summary>
      private Globals.Side _serveFromSide;
      private float _timer;
      private const float WaitForServeTime = 0.8f;
      private bool _inServePosition;

      public ServeState(PickleballController context) : base(context)
      {
         _serveFromSide = Globals.Side.Left;
      }

      public override void In()
      {
         base.In();
         _timer = 0;
         _inServePosition = false;
         Context.Opponent.MoveToServePosition(_serveFromSide);
      }

      public override void Update()
      {
         base.Update();

         if (Context.InGameMessageSystem.IsMessageCurrentlyDisplayed)
            return;
         
         if (!_inServePosition && Context.Opponent.PositionReached)
         {
            _inServePosition = true;
            Context.Opponent.ReadyForServe(_serveFromSide);
            // Flipped only after ReadyForServe, so the side just readied is the one used, and the
            // next serve uses the other.
            _serveFromSide = _serveFromSide == Globals.Side.Left ? Globals.Side.Right : Globals.Side.Left;
         }
         
         if(!_inServePosition)
            return;

         _timer += Time.deltaTime;
         // Counts only after the opponent is ready and while no message shows.
         if (_timer >= WaitForServeTime)
         {
            Context.OnServe();
            Context.Opponent.ServeBall();
            Context.PickleballStateMachine.SetState(Context.PickleballStateMachine.VolleyState, false);
         }
      }
   }
}
