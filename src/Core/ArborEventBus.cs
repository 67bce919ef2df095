/*
 * Dispatches events synchronously, either by C# type through typed Subscription handles or by
 * string topic for Lua callbacks. Handlers run on the publisher's call stack in the order they
 * subscribed. Both registries are static dictionaries whose lists are created on first use, and
 * this code takes no locks on them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MoonSharp.Interpreter;

/// <summary>
/// These classes carry no data and serve only as type keys for typed publishing.
/// </summary>
public class EventCloudCommitFinished { }
public class EventPostUserIdentityEstablished { }
public class EventGuestAuthRequested { }
public class EventSceneTransitionCompleted { }
public class EventInventoryRefreshed { }

// A handle to one subscription; pass it back to Unsubscribe.
public class Subscription<T>
{
	public readonly Action<T> handler;
	public Subscription(Action<T> _handler) { handler = _handler; }
}

// Synchronous publish/subscribe keyed by event type, plus string topics for Lua.
public static class ArborEventBus
{
	/// <summary>
	/// Each event type maps to a List&lt;Subscription&lt;T&gt;&gt; stored as a non-generic IList,
	/// so ListFor casts it back.
	/// </summary>
	static Dictionary<Type, IList> subscriptions = new Dictionary<Type, IList>();
	static Dictionary<string, List<ScriptFunctionDelegate>> topics = new Dictionary<string, List<ScriptFunctionDelegate>>();

	static List<Subscription<T>> ListFor<T>()
	{
		if (!subscriptions.ContainsKey(typeof(T)))
			subscriptions[typeof(T)] = new List<Subscription<T>>();
		return (List<Subscription<T>>)subscriptions[typeof(T)];
	}

	public static Subscription<T> Subscribe<T>(Action<T> handler)
	{
		Subscription<T> subscription = new Subscription<T>(handler);
		ListFor<T>().Add(subscription);
		return subscription;
	}

	public static void Unsubscribe<T>(Subscription<T> subscription)
	{
		// Removes the first matching handle by reference; an unknown handle leaves the list
		// unchanged.
		ListFor<T>().Remove(subscription);
	}

	public static void Publish<T>(T e)
	{
		List<Subscription<T>> list = ListFor<T>();
		// A snapshot lets handlers subscribe or unsubscribe during dispatch. The Contains check
		// skips handles removed earlier in the same publish, and handles added during it wait for
		// the next one.
		foreach (Subscription<T> subscription in list.ToArray())
		{
			if (list.Contains(subscription))
				subscription.handler(e);
		}
	}

	public static void Subscribe(string topic, ScriptFunctionDelegate callback)
	{
		if (!topics.ContainsKey(topic))
			topics[topic] = new List<ScriptFunctionDelegate>();
		topics[topic].Add(callback);
	}

	public static void Publish(string topic, string msg)
	{
		if (!topics.ContainsKey(topic))
			return;
		// The snapshot lets callbacks add to this topic while it is being published; the same
		// callback subscribed twice runs twice.
		foreach (ScriptFunctionDelegate callback in topics[topic].ToArray())
			callback(msg);
	}
}
