/*
 * Holds an upper-cased in-game message with its display time, which defaults to 5 seconds, plus
 * flags for celebrating and for being skippable.
 */
namespace UI.InGameUI
{
    public class InGameMessage
    {
        private const float MessageExpiry = 20f;
        private const float MessageDisplayTime = 5f;

        public string Message { get; }
        public float DisplayTime { get; }
        public bool Celebrate { get; }
        public bool Skippable { get; }

        public bool Expired => _expireTimer > MessageExpiry;

        private float _expireTimer;

        public InGameMessage(string message, bool skippable = false, bool celebrate = false, float displayTime = MessageDisplayTime)
        {
            Message = message.ToUpper();
            DisplayTime = displayTime;
            Celebrate = celebrate;
            Skippable = skippable;
        }

        public void UpdateExpireTime(float deltaTime)
        {
            // Only skippable messages age, so non-skippable ones never report Expired. A skippable
            // message expires once more than 20 seconds have been added to its timer.
            if ( !Skippable )
            {
                return;
            }

            _expireTimer += deltaTime;
        }
    }
}
