namespace Assessment.FirstTimeAssessment
{
    /// <summary>
    /// Mode the first-time assessment scene is running in.
    /// </summary>
    public enum AssessmentMode
    {
        /// <summary>
        /// CameraBasicsOnly runs a reduced part of the assessment.
        /// </summary>
        FirstTime,
        Repeat,
        CameraBasicsOnly
    }
}
