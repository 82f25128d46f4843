/*
 * Wraps Xamarin.Forms MessagingCenter so that each Subscribe and Unsubscribe made through this
 * class is also recorded in a static list of sender type, subscriber and message. The verify
 * methods read that list and log warnings about subscriptions still open, for one subscriber or
 * across the app. Calls made directly on MessagingCenter are not recorded here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Base
{
    public class MessagingCenterX
    {
        /// <summary>
        /// Tuples compare by value, so Unsubscribe removes an entry by building an equal one; a
        /// pair subscribed twice leaves two entries, and each Unsubscribe removes one.
        /// </summary>
        private static List<Tuple<Type, object, string>> s_subscriptions = new List<Tuple<Type, object, string>>();

        public static void verify(Page page, object subscriber)
        {
            // Only the first open subscription for this subscriber is reported.
            Tuple<Type, object, string> m = s_subscriptions.FirstOrDefault(t => t.Item2 == subscriber);
            if (m != null)
            {
                string s = string.Format("Message \"{0}:{1}\" not unsubscribed from {2}", m.Item1.Name, m.Item3, m.Item2.GetType().Name);
                Logger.Log(LogSeverity.Warning, LogCategory.User, s);
            }
        }
        public static void verifyClean()
        {
            if (s_subscriptions.Count > 0)
            {
                // Logs the total count, then details only the first remaining entry.
                Logger.Log(LogSeverity.Warning, LogCategory.User, "{0} messages have not been unsubscribed", s_subscriptions.Count);

                Tuple<Type, object, string> m = s_subscriptions[0];
                string s = string.Format("Message \"{0}:{1}\" not unsubscribed from {2}", m.Item1.Name, m.Item3, m.Item2.GetType().Name);
                Logger.Log(LogSeverity.Warning, LogCategory.User, s);
            }
        }
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            MessagingCenter.Subscribe<TSender>(subscriber, message, callback, source);
            s_subscriptions.Add(new Tuple<Type, object, string>(typeof(TSender), subscriber, message));
        }
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            MessagingCenter.Subscribe<TSender, TArgs>(subscriber, message, callback, source);
            // TArgs is not stored, so an entry from either Subscribe overload is removed by either
            // Unsubscribe overload with the same sender type, subscriber and message.
            s_subscriptions.Add(new Tuple<Type, object, string>(typeof(TSender), subscriber, message));
        }
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            MessagingCenter.Unsubscribe<TSender>(subscriber, message);
            s_subscriptions.Remove(new Tuple<Type, object, string>(typeof(TSender), subscriber, message));
        }
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            MessagingCenter.Unsubscribe<TSender, TArgs>(subscriber, message);
            s_subscriptions.Remove(new Tuple<Type, object, string>(typeof(TSender), subscriber, message));
        }
    }
}
