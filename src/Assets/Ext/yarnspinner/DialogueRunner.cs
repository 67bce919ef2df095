/*
 * Runs Yarn dialogue through one registered instance reached by the static members. StartDialogue
 * picks a node and steps the Yarn Dialogue until a line or option set pauses it. Lines and option
 * sets go to static callbacks along with a continuation, and the awaiting_continue and
 * awaiting_option flags let only the expected continuation through, so repeated or stale calls do
 * nothing. <<commands>> run by reflection on YarnCommands methods, and each config refresh reloads
 * all yarn programs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Yarn;
using Yarn.Unity;

public class DialogueRunner : MonoBehaviour
{
	/// <summary>
	/// Only Awake assigns this. The first runner to wake takes it and listens for config refreshes,
	/// and a later runner is never picked up, even after the first is destroyed.
	/// </summary>
	static DialogueRunner instance;
	static Action<Line, Action> on_line_reached;
	static Action<OptionSet, Action<int>> on_options_reached;

	Dialogue dialogue;
	YarnCommands yarn_commands;
	bool awaiting_continue;
	bool awaiting_option;

	public static bool IsDialogueRunning { get { return instance != null && instance.Runtime.IsActive; } }

	public static bool NodeExists(string node_name)
	{
		return instance != null && instance.Runtime.NodeExists(node_name);
	}

	public static void RegisterForOnLineReached(Action<Line, Action> callback) { on_line_reached += callback; }
	public static void UnRegisterForOnLineReached(Action<Line, Action> callback) { on_line_reached -= callback; }
	public static void RegisterForOnOptionsReached(Action<OptionSet, Action<int>> callback) { on_options_reached += callback; }
	public static void UnRegisterForOnOptionsReached(Action<OptionSet, Action<int>> callback) { on_options_reached -= callback; }

	/// <summary>
	/// Created on first use with its handlers wired once. Node start and completion go to every
	/// NodeVisitedTracker on this GameObject, and dialogue completion clears both flags so that a
	/// continuation a listener still holds does nothing.
	/// </summary>
	Dialogue Runtime
	{
		get
		{
			if (dialogue == null)
			{
				dialogue = new Dialogue(new MemoryVariableStore());
				dialogue.LineHandler = HandleLine;
				dialogue.OptionsHandler = HandleOptions;
				dialogue.CommandHandler = HandleCommand;
				dialogue.NodeStartHandler = (string node_name) => {
					foreach (NodeVisitedTracker tracker in GetComponents<NodeVisitedTracker>())
						tracker.NodeStart(node_name);
					return HandlerExecutionType.ContinueExecution;
				};
				dialogue.NodeCompleteHandler = (string node_name) => {
					foreach (NodeVisitedTracker tracker in GetComponents<NodeVisitedTracker>())
						tracker.NodeComplete(node_name);
					return HandlerExecutionType.ContinueExecution;
				};
				dialogue.DialogueCompleteHandler = () => {
					awaiting_continue = false;
					awaiting_option = false;
				};
			}
			return dialogue;
		}
	}

	void Awake()
	{
		if (instance == null || instance == this)
		{
			instance = this;
			ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefreshed);
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
			ArborConfig.UnRegisterOnRefreshedCallback(_OnConfigRefreshed);
		}
	}

	// The config was (re)loaded: recompile every cached .yarn asset and replace the loaded nodes and line texts.
	void _OnConfigRefreshed()
	{
		// Unloading first drops nodes that are no longer present. A program that fails to add is
		// logged and skipped, while a failure in GetYarnPrograms itself keeps the programs added
		// so far.
		Runtime.UnloadAll();
		ArborDialogueData.strings.Clear();
		try
		{
			foreach (YarnProgram program in ArborSheet.GetYarnPrograms())
			{
				if (program == null)
					continue;
				try
				{
					Runtime.AddProgram(program.GetProgram());
				}
				catch (InvalidOperationException e)
				{
					ArborDebug.LogError("[DialogueRunner] Skipped a yarn program: " + e.Message);
				}
			}
		}
		catch (Exception e)
		{
			ArborDebug.LogError("[DialogueRunner] Failed to load yarn programs: " + e.Message);
		}
		ArborDebug.Log("[DialogueRunner] Loaded yarn nodes [" + string.Join(", ", Runtime.NodeNames) + "]");
	}

	public void StartDialogue(string node_name)
	{
		// Stopping before the name check means an unknown node still ends the running dialogue.
		if (Runtime.IsActive)
			Runtime.Stop();
		if (!Runtime.NodeExists(node_name))
		{
			ArborDebug.LogError("[DialogueRunner.StartDialogue] No yarn node named [" + node_name + "]");
			return;
		}
		Runtime.SetNode(node_name);
		awaiting_continue = true;
		ContinueDialogue();
	}

	public void AddFunction(string name, int param_count, Func<Value[], object> implementation)
	{
		Runtime.Library.RegisterFunction(name, param_count, implementation);
	}

	public IEnumerable<string> GetTagsForNode(string node_name)
	{
		return Runtime.GetTagsForNode(node_name);
	}

	// Handed out with every line. It also resumes after an option was chosen; any other call does nothing.
	void ContinueDialogue()
	{
		if (!awaiting_continue)
			return;
		awaiting_continue = false;
		try
		{
			Runtime.Continue();
		}
		catch (Exception e)
		{
			ArborDebug.LogError("[DialogueRunner] Dialogue stopped on an error: " + e.Message);
			Runtime.Stop();
		}
	}

	/// <summary>
	/// Records the choice and reopens awaiting_continue without resuming; the dialogue moves on at
	/// the next ContinueDialogue call.
	/// </summary>
	void SelectOption(int option_index)
	{
		if (!awaiting_option)
			return;
		awaiting_option = false;
		Runtime.SetSelectedOption(option_index);
		awaiting_continue = true;
	}

	HandlerExecutionType HandleLine(Line line)
	{
		// With no line listener, the line is skipped and execution runs on.
		if (on_line_reached == null)
			return HandlerExecutionType.ContinueExecution;
		awaiting_continue = true;
		on_line_reached(line, ContinueDialogue);
		return HandlerExecutionType.PauseExecution;
	}

	void HandleOptions(OptionSet options)
	{
		if (on_options_reached == null)
		{
			ArborDebug.LogWarning("[DialogueRunner] Options reached with nobody to choose; stopping the dialogue.");
			Runtime.Stop();
			return;
		}
		awaiting_option = true;
		on_options_reached(options, SelectOption);
	}

	// <<name arg1 "arg two">> runs the YarnCommands method marked [YarnCommand("name")] whose parameters fit the arguments.
	HandlerExecutionType HandleCommand(Command command)
	{
		// Tokens are either quoted strings, with escapes undone by Regex.Unescape, or runs of
		// non-space characters: walk "Big Tree" 3 gives walk, Big Tree and 3. Blank text runs
		// nothing.
		List<string> parts = Regex.Matches(command.Text, "\"((?:[^\"\\\\]|\\\\.)*)\"|\\S+")
			.Cast<Match>().Select(m => m.Groups[1].Success ? Regex.Unescape(m.Groups[1].Value) : m.Value).ToList();
		if (parts.Count == 0)
			return HandlerExecutionType.ContinueExecution;
		string[] args = parts.Skip(1).ToArray();

		// A method fits when the argument count lies between its required and total parameter
		// counts, so (string a, int b = 1) takes one or two arguments. Among several fits, the
		// first that reflection returns wins.
		MethodInfo method = typeof(YarnCommands).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
			.Where(m => m.GetCustomAttributes<YarnCommandAttribute>().Any(a => a.commandString == parts[0]))
			.FirstOrDefault(m => args.Length <= m.GetParameters().Length && args.Length >= m.GetParameters().Count(p => !p.IsOptional));
		if (method == null)
		{
			ArborDebug.LogError("[DialogueRunner] No yarn command matches <<" + command.Text + ">>");
			return HandlerExecutionType.ContinueExecution;
		}
		// The YarnCommands is looked up once and kept. If it is destroyed, Unity's == null turns
		// true and it is looked up again.
		if (yarn_commands == null && !method.IsStatic)
			yarn_commands = FindObjectOfType<YarnCommands>();
		if (yarn_commands == null && !method.IsStatic)
		{
			ArborDebug.LogError("[DialogueRunner] No YarnCommands in the scene to run <<" + command.Text + ">>");
			return HandlerExecutionType.ContinueExecution;
		}

		try
		{
			ParameterInfo[] parameters = method.GetParameters();
			object[] values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
				values[i] = i < args.Length ? ConvertArgument(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
			method.Invoke(method.IsStatic ? null : yarn_commands, values);
		}
		catch (Exception e)
		{
			// Invoke wraps the command's own exception in TargetInvocationException, so the inner
			// one is logged. Bad argument conversions land here too, and the dialogue continues
			// either way.
			Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
			ArborDebug.LogError("[DialogueRunner] Yarn command <<" + command.Text + ">> failed: " + cause.Message);
		}
		return HandlerExecutionType.ContinueExecution;
	}

	/// <summary>
	/// Enum names match case-insensitively. Other types use the invariant culture, so "1.5" parses
	/// as 1.5 under any locale.
	/// </summary>
	static object ConvertArgument(string arg, Type type)
	{
		if (type == typeof(string))
			return arg;
		if (type.IsEnum)
			return Enum.Parse(type, arg, true);
		return Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
	}
}
