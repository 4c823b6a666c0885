namespace AIAgent
{
    /// <summary>
    /// A check attached to a generated turn of a prompt-quality test scenario.
    /// </summary>
    [System.Serializable]
    public class AIPromptTestAssert
    {
    }
}
