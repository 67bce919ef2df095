/*
 * Shared delegate types named by their return and parameter types, so callers can pass callbacks
 * without declaring their own.
 */
using System.Collections.Generic;
using UnityEngine;

public delegate void DelegateVoidNoParam();
public delegate bool DelegateBoolNoParam();
public delegate bool DelegateBoolStringParam(string s);
public delegate string DelegateStringNoParam();
public delegate string DelegateStringStringParam(string s);
public delegate void DelegateVoidStringParam(string s);
public delegate void DelegateVoidFloatParam(float f);
public delegate void DelegateVoidStringByteParam(string s, byte[] b);
/// <summary>
/// Used as a failure callback carrying an error, a message and a code, as in ArborUserManager's
/// inventory request.
/// </summary>
public delegate void DelegateVoidStringStringIntParam(string error, string msg, int code);
public delegate void DelegateVoidStringStringStringParam(string new_v, string old_v, string key);
public delegate void DelegateVoidVector3Param(Vector3 v);
public delegate void DelegateVoidVector2IntParam(Vector2Int v);
public delegate void DelegateVoidScriptParam(MoonSharp.Interpreter.Script script);
public delegate List<string> DelegateListStringNoParam();
public delegate void DelegateArborConfigRefreshResultParam(ArborConfigRefreshResult result);
