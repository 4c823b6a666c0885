using System.Collections.Generic;

namespace WCF
{
    /// <summary>
    /// Provides allowed retry times in seconds.
    /// Will eventually run out of retry times, and will
    /// not be prepared to progress past that retry time.
    /// </summary>
    public class RetryTimeProvider
    {
        /// <summary>
        /// Schedule: 0.5, 1, 2, 3, 4 s, then 24 attempts of 5 s each, which is 29 attempts and
        /// about 130.5 s in total.
        /// </summary>
        private const int LongRetryAttempts = 24;
        public const int LongRetryTime = 5;

        private readonly List<float> _retryTimes;
        private int _index;

        public RetryTimeProvider()
        {
            _retryTimes = new List<float>
            {
                .5f,
                1,
                2,
                3,
                4
            };

            for(int i = 0; i < LongRetryAttempts; ++i)
            {
                _retryTimes.Add(LongRetryTime);
            }
        }

        /// <summary>
        /// Becomes false once the index passes the last entry, and stays false.
        /// </summary>
        public bool HasRetryRemaining()
        {
            return _index < _retryTimes.Count;
        }

        /// <summary>
        /// Past the end it keeps returning 5 s instead of throwing; callers must check
        /// HasRetryRemaining to stop.
        /// </summary>
        public float GetRetryTime()
        {
            if(!HasRetryRemaining())
            {
                return LongRetryTime;
            }

            return _retryTimes[_index];
        }

        /// <summary>
        /// Not clamped, so the index can keep growing past the list.
        /// </summary>
        public void GoToNextRetryTime()
        {
            ++_index;
        }
    }
}
