/*
 * Routes published events to subscriber methods by reflection. Subscribers are kept in one static
 * list that is guarded by a lock. Publish copies that list, scans each subscriber's public methods
 * for an EventHandlerAttribute naming the event's exact type, and invokes each match with the
 * event's Values as arguments. Because an event's constructor fixes the order of those values,
 * handler parameters must follow the same order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.VoyageControl;

namespace Torrimex.Obdatra.EventMediatorInterface
{
	/// <summary>
	/// Marks a public method as the handler of an event; its parameters are the event's values in order.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class EventHandlerAttribute : Attribute
	{
		public EventHandlerAttribute(Type eventType, bool onUIThread)
		{
			EventType = eventType;
			OnUIThread = onUIThread;
		}

		public Type EventType { get; private set; }

		public bool OnUIThread { get; private set; }
	}
}

namespace Torrimex.Obdatra.VoyageControl
{
	public enum AnchorEventEnum
	{
		AnchorDropped,
		AnchorHome
	}
}

namespace Torrimex.Obdatra.EventMediatorPublishableEvents
{
	/// <summary>
	/// An event that the mediator hands to its subscribers' handlers as values.
	/// </summary>
	public abstract class PublishableEventArgs : EventArgs
	{
		protected PublishableEventArgs(params object[] values)
		{
			// Values keep the constructor's order, so AnchorEventArgs(id, AnchorDropped) yields
			// [id, AnchorDropped] and its handler takes (Guid, AnchorEventEnum).
			Values = values;
		}

		public object[] Values { get; private set; }
	}

	public class CachedDataSetUpdatedEventArgs : PublishableEventArgs
	{
		public CachedDataSetUpdatedEventArgs(string dataSetName) : base(dataSetName)
		{
		}
	}

	public class AnchorEventArgs : PublishableEventArgs
	{
		public AnchorEventArgs(Guid userObjectID, AnchorEventEnum type) : base(userObjectID, type)
		{
		}
	}
}

namespace Torrimex.Obdatra.EventMediator
{
	/// <summary>
	/// Hands published events to the handlers of the subscribed objects.
	/// </summary>
	public static class EventMediatorFacade
	{
		private static readonly List<object> _subscribers = new List<object>();

		public static void Subscribe(object subscriber)
		{
			lock (_subscribers)
			{
				// Adding the same object twice makes its handlers run twice for each event.
				_subscribers.Add(subscriber);
			}
		}

		public static void Unsubscribe(object subscriber)
		{
			lock (_subscribers)
			{
				// List.Remove drops only the first occurrence and does nothing if the object is
				// absent.
				_subscribers.Remove(subscriber);
			}
		}

		public static void Publish(PublishableEventArgs e)
		{
			object[] subscribers;
			lock (_subscribers)
			{
				// Working on a copy lets handlers subscribe or unsubscribe during Publish, and no
				// lock is held while they run.
				subscribers = _subscribers.ToArray();
			}
			foreach (object subscriber in subscribers)
			{
				foreach (MethodInfo method in subscriber.GetType().GetMethods())
				{
					foreach (EventHandlerAttribute handler in method.GetCustomAttributes(typeof(EventHandlerAttribute), true))
					{
						// The types must match exactly, so a handler for a base event type is not
						// called for a derived event.
						if (handler.EventType == e.GetType())
						{
							// MethodInfo.Invoke throws when the parameter count or types differ
							// from Values.
							Action call = () => method.Invoke(subscriber, e.Values);
							if (handler.OnUIThread)
							{
								SingletonApplicationContext.Invoke(call, false);
							}
							else
							{
								call();
							}
						}
					}
				}
			}
		}
	}
}
