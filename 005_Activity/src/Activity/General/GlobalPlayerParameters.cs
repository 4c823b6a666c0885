/*
 * Every assignment to Reflex raises ReflexParameterChangeEvent with the new value, even when it is
 * unchanged; the empty default lets the event fire with no subscribers.
 */
using System;

namespace Activity.General
{
  public class GlobalPlayerParameters
  {
    public static float Reflex
    {
      get { return _reflex; }
      set
      {
        _reflex = value;
        ReflexParameterChangeEvent(_reflex);
      }
    }

    public static Action<float> ReflexParameterChangeEvent = (x) => { };

    private static float _reflex = 0f;
  }
}
