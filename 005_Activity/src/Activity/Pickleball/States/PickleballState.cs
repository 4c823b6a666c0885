/*
 * Shared base giving each pickleball state the PickleballController as its context.
 */
using Activity.General;
using UnityEngine;

namespace Activity.Pickleball.States
{
   public class PickleballState : State<PickleballController>
   {
      protected PickleballState(PickleballController context) : base(context) { }
   }
}
