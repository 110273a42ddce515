/*
 * Queues callbacks aimed at a client and, once Send gets a non-null client, runs them in the order
 * added and then empties the queue.
 */
using System.Collections.Generic;

namespace Mimerex.Hd
{
	public class DelayedNotification<WsType> where WsType : class
	{
		private readonly List<Notification> delayedNotifications;

		public DelayedNotification()
		{
			delayedNotifications = new List<Notification>();
		}

		public void Add(Notification notification)
		{
			delayedNotifications.Add(notification);
		}

		public void Clear()
		{
			delayedNotifications.Clear();
		}

		public void Send(WsType wsClient)
		{
			// A null client returns early and leaves the queue as it is for a later Send.
			if (wsClient == null)
				return;
			foreach (Notification notification in delayedNotifications)
			{
				notification(wsClient);
			}
			delayedNotifications.Clear();
		}

		public delegate void Notification(WsType client);
	}
}
