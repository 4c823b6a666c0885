using System;

namespace Assessment.FirstTimeAssessment.StateMachine
{
    /// <summary>
    /// Marks a class as a state of the first-time assessment state machine.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class FirstTimeAssessmentStateAttribute : Attribute
    {
    }
}
