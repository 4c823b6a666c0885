/*
 * Keeps pending profile-change notifications in one static FIFO queue that every caller shares.
 * Peek and Dequeue return null on an empty queue instead of throwing, so a reader can look at the
 * head, show it, and remove it only once it is finished with it.
 */
using General;
using System.Collections.Generic;

namespace UI.General
{
    public static class ProfileChangeNotificationQueue
    {
        private static readonly Queue<ProfileChangeNotification> _queue = new Queue<ProfileChangeNotification>();

        public static int Count => _queue.Count;

        public static void Enqueue(ProfileChangeNotification notification)
        {
            _queue.Enqueue(notification);
        }

        public static void Enqueue(string localizationKey)
        {
            _queue.Enqueue(new ProfileChangeNotification(localizationKey, 0.5f));
        }

        public static ProfileChangeNotification Peek()
        {
            return _queue.Count > 0 ? _queue.Peek() : null;
        }

        public static ProfileChangeNotification Dequeue()
        {
            return _queue.Count > 0 ? _queue.Dequeue() : null;
        }

        public static void Clear()
        {
            _queue.Clear();
        }
    }
}
