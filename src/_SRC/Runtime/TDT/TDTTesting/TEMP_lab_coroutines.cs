/*
 * Experiments with coroutine scheduling. Pressing E starts Test2 through ArborCoroutine; Test2
 * launches three Test22 coroutines, and each waits one second in ArborCoroutine time before
 * logging its label. A private stack together with Fire sketches a manual runner for nested
 * coroutines. Fire steps the top enumerator once, pops it when it finishes, and pushes any
 * IEnumerator it yields, so the inner one runs before the outer resumes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.InputSystem;

public class TEMP_lab_coroutines : MonoBehaviour
{
	private float timer = 3.0f;
    /// <summary>
    /// Enumerators waiting to be stepped. The top one is advanced first.
    /// </summary>
    private Stack <IEnumerator> coroutines = new Stack<IEnumerator>();
	
    private void Start()
    {
        
    }

    
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.E)) {
            LaunchTests();
        }
    }

    private IEnumerator LaunchCoroutineAndWait(IEnumerator i)
    {
        while (true)
        {
            _LaunchCoroutine(i);
            yield return null;
        }
    }
    private void _LaunchCoroutine(IEnumerator i)
    {
        coroutines.Push(i);
    }
    private void LaunchTests()
    {
        ArborDebug.Log($"cotest STARTING TESTS");
        ArborCoroutine.ArborStartCoroutine2(Test2(), this);
    }
    private IEnumerator Test1()
    {
        ArborDebug.Log($"COTEST A");
        ArborDebug.Log($"COTEST B");
        yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForArborSeconds(2.0f), this);
        ArborDebug.Log($"COTEST C");
        
        
    }

    private IEnumerator Test3()
    {
        ArborDebug.Log($"COTEST A");
        ArborDebug.Log($"COTEST B");
        yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForArborSeconds(2.0f), this);
        ArborDebug.Log($"COTEST C");

        
    }
    private IEnumerator Test2()
    {
        // All three start before Test2's first yield, so they run side by side and each logs its
        // label about one second later.
        ArborCoroutine.ArborStartCoroutine2(Test22("1"), this);
        ArborCoroutine.ArborStartCoroutine2(Test22("2"), this);
        ArborCoroutine.ArborStartCoroutine2(Test22("3"), this);
        

        
        yield return null;
    }
    private IEnumerator Test22(string msg)
    {
        yield return ArborCoroutine.WaitForArborSeconds(1.0f);
        ArborDebug.Log($"COTEST {msg}");
    }
    private void Fire()
    {
        // An empty stack does nothing.
        if (coroutines.Count<=0) return;
        IEnumerator next = coroutines.Peek();
        // A finished enumerator is popped, and the one below it is stepped on the next call.
        if (next.MoveNext()==false)
        {
            coroutines.Pop();
            return;
        }
        if (next.Current != null) ArborDebug.Log($"[lab] type : {next.Current.GetType()}");

        if (next.Current is YieldInstruction)
        {
            ArborDebug.Log("[lab] Found yield instruction...");

        }
        // A yielded IEnumerator goes on top, so the next call steps it instead of its parent,
        // mirroring a nested yield return.
        if (next.Current is IEnumerator)
        {
            ArborDebug.Log("[lab] Adding IEnumerator to run list...");
            IEnumerator new_coroutine
                = next.Current as IEnumerator;
            coroutines.Push(new_coroutine);
        }
    }

    private IEnumerator AverageCoroutine()
    {
        ArborDebug.Log("[lab] Running average coroutine");
        ArborDebug.Log("[lab] Pre inner launch");
        // Yields the inner enumerator itself, which a stack runner like Fire would push and finish
        // before the post line logs.
        yield return InnerCoroutine();
        ArborDebug.Log("[lab] Post inner launch");
        yield return null;
        ArborDebug.Log("[lab] Ending average coroutine");
    }

    private IEnumerator InnerCoroutine()
    {
        ArborDebug.Log("[lab] Running inner coroutine");
        yield return null;

    }

}
