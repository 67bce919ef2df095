/*
 * Runs coroutines on a manual sim tick instead of Unity's frame loop. Each SimRoutine holds a
 * stack of nested enumerators, and AdvanceAllCoroutines steps every live routine until it yields a
 * plain value. A yielded YieldInstruction is handed to Unity's scheduler on the host, and the
 * routine pauses until it finishes. The timed helpers wait or interpolate using ArborTimeManager's
 * clock rather than frame time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class ArborCoroutine
{
	// A running sim routine. Yield it (in a Unity coroutine or a sim routine) to wait until it ends.
	public class SimRoutine : CustomYieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly MonoBehaviour owner;
		/// <summary>
		/// Set when an owner was given, so a destroyed owner (which compares equal to null) stops
		/// the routine. ReferenceEquals tells "no owner" apart from "a dead owner".
		/// </summary>
		internal readonly bool owned;
		internal bool done;
		internal bool waiting_on_unity;

		internal SimRoutine(IEnumerator routine, MonoBehaviour _owner)
		{
			stack.Push(routine);
			owner = _owner;
			owned = !ReferenceEquals(_owner, null);
		}

		public override bool keepWaiting { get { return !done; } }
	}

	static List<SimRoutine> sim_routines = new List<SimRoutine>();

	public static void ArborStartCoroutine2(IEnumerator routine, MonoBehaviour owner)
	{
		StartSim(routine, owner);
	}

	public static SimRoutine ArborStartCoroutineAlt2(IEnumerator routine, MonoBehaviour owner = null)
	{
		return StartSim(routine, owner);
	}

	public static void ArborStopCoroutines2(MonoBehaviour owner)
	{
		foreach (SimRoutine r in sim_routines)
		{
			if (ReferenceEquals(r.owner, owner))
				Stop(r);
		}
	}

	// One sim tick for every routine that was running when the tick began.
	public static void AdvanceAllCoroutines()
	{
		// Iterates a copy, so routines started during a step join the list without breaking the
		// loop. Those routines already took their first step in StartSim.
		foreach (SimRoutine r in sim_routines.ToArray())
		{
			if (!r.done)
				Step(r);
		}
		sim_routines.RemoveAll(r => r.done);
	}

	static SimRoutine StartSim(IEnumerator routine, MonoBehaviour owner)
	{
		SimRoutine r = new SimRoutine(routine, owner);
		if (routine == null)
		{
			r.done = true;
			return r;
		}
		sim_routines.Add(r);
		// Runs at once up to its first yield, as a Unity coroutine does.
		Step(r);
		return r;
	}

	static void Stop(SimRoutine r)
	{
		if (r.done)
			return;
		r.done = true;
		// Disposing an iterator runs its pending finally blocks, such as the unsubscribe in
		// WaitForSecondsClickToSkip.
		foreach (IEnumerator e in r.stack)
			(e as IDisposable)?.Dispose();
		r.stack.Clear();
	}

	static void Step(SimRoutine r)
	{
		if (r.owned && r.owner == null)
		{
			Stop(r);
			return;
		}
		if (r.waiting_on_unity)
			return;

		while (!r.done)
		{
			if (r.stack.Count == 0)
			{
				r.done = true;
				return;
			}

			IEnumerator top = r.stack.Peek();
			bool moved;
			try
			{
				moved = top.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Stop(r);
				return;
			}
			// The routine may have been stopped during its own MoveNext, e.g. through
			// ArborStopCoroutines2 on its owner.
			if (r.done)
				return;
			if (!moved)
			{
				r.stack.Pop();
				continue;
			}

			object yielded = top.Current;
			// A yielded enumerator runs nested on the same tick, and its parent resumes when it
			// ends. A yielded SimRoutine is itself an IEnumerator (a CustomYieldInstruction), so
			// it is pushed here and waited on until it is done.
			if (yielded is IEnumerator nested)
			{
				r.stack.Push(nested);
				continue;
			}
			if (yielded is YieldInstruction)
			{
				// WaitForSeconds, Coroutine, ...: Unity's scheduler runs it; the routine resumes on the first tick after.
				r.waiting_on_unity = true;
				Host().StartCoroutine(WaitOnUnity(yielded, r));
			}
			// Any other yield, null included, ends this tick's step.
			return;
		}
	}

	static IEnumerator WaitOnUnity(object instruction, SimRoutine r)
	{
		yield return instruction;
		r.waiting_on_unity = false;
	}

	static bool ArborSecondsPassed(float start, float sec)
	{
		// The 0.0001 s slack lets a wait of exactly sec count as done despite float rounding.
		return ArborTimeManager.GetTime() - start >= sec - 0.0001f;
	}

	public static IEnumerator WaitForArborSeconds(float sec)
	{
		float start = ArborTimeManager.GetTime();
		while (!ArborSecondsPassed(start, sec))
			yield return null;
	}

	// Like WaitForArborSeconds, but a click (EventMouseDown) during the wait ends it early.
	public static IEnumerator WaitForSecondsClickToSkip(float sec)
	{
		bool clicked = false;
		Subscription<EventMouseDown> sub = ArborEventBus.Subscribe<EventMouseDown>(e => clicked = true);
		try
		{
			float start = ArborTimeManager.GetTime();
			while (!clicked && !ArborSecondsPassed(start, sec))
				yield return null;
		}
		finally
		{
			ArborEventBus.Unsubscribe(sub);
		}
	}

	static float Progress(float start, float sec, AnimationCurve ease, out bool finished)
	{
		// A zero or negative duration jumps straight to the end. E.g. 0.5 s into a 2 s move gives
		// t = 0.25 before easing.
		float t = sec <= 0f ? 1f : Mathf.Clamp01((ArborTimeManager.GetTime() - start) / sec);
		finished = t >= 1f;
		return ease == null ? t : ease.Evaluate(t);
	}

	public static IEnumerator MoveObjectOverTime(RectTransform rt, Vector2 from, Vector2 to, float sec, AnimationCurve ease)
	{
		float start = ArborTimeManager.GetTime();
		bool finished = false;
		// Stops early if the target is destroyed. The last pass sets the end value and finishes
		// without yielding again.
		while (!finished && rt != null)
		{
			rt.anchoredPosition = Vector2.LerpUnclamped(from, to, Progress(start, sec, ease, out finished));
			if (!finished)
				yield return null;
		}
	}

	// Moves t from a point towards a moving target (follow's position plus offset).
	public static IEnumerator MoveObjectOverTime(Transform t, Vector3 from, Transform follow, Vector3 offset, float sec, AnimationCurve ease)
	{
		float start = ArborTimeManager.GetTime();
		bool finished = false;
		while (!finished && t != null && follow != null)
		{
			t.position = Vector3.LerpUnclamped(from, follow.position + offset, Progress(start, sec, ease, out finished));
			if (!finished)
				yield return null;
		}
	}

	public static IEnumerator ChangeColorOverTime(Image img, Color from, Color to, float sec, AnimationCurve ease)
	{
		float start = ArborTimeManager.GetTime();
		bool finished = false;
		while (!finished && img != null)
		{
			img.color = Color.LerpUnclamped(from, to, Progress(start, sec, ease, out finished));
			if (!finished)
				yield return null;
		}
	}

	public static IEnumerator ChangeValueOverTime(Action<float> set, float from, float to, float sec, AnimationCurve ease)
	{
		float start = ArborTimeManager.GetTime();
		bool finished = false;
		while (!finished)
		{
			set(Mathf.LerpUnclamped(from, to, Progress(start, sec, ease, out finished)));
			if (!finished)
				yield return null;
		}
	}
}
