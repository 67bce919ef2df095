// Stand-in for Yarn Spinner 1.x: Dialogue, a small VM running compiled nodes and reporting through handlers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yarn
{
	/// <summary>
	/// Runs compiled nodes as a small stack machine: SetNode enters a node, and Continue calls Step
	/// while the state is Running, each Step moving to a pending node, ending the dialogue once the
	/// node's instructions run out, or executing one instruction. Handlers are called through
	/// Deliver, which suspends only when one returns PauseExecution without having called Continue
	/// itself (compared through continue_calls); a nested Continue just sets Running for the outer
	/// loop. ShowOptions with options waits for SetSelectedOption, which queues the option's node
	/// or jumps to its label; Continue must then be called again.
	/// </summary>
	public enum HandlerExecutionType { PauseExecution, ContinueExecution }

	public delegate HandlerExecutionType LineHandler(Line line);
	public delegate void OptionsHandler(OptionSet options);
	public delegate HandlerExecutionType CommandHandler(Command command);
	public delegate HandlerExecutionType NodeStartHandler(string startedNodeName);
	public delegate HandlerExecutionType NodeCompleteHandler(string completedNodeName);
	public delegate void DialogueCompleteHandler();

	// Use: AddProgram, SetNode(name), Continue(). Execution runs until a handler returns PauseExecution
	// (call Continue() again later), or options are shown (call SetSelectedOption(i), then Continue()).
	public class Dialogue
	{
		enum State { Stopped, Suspended, WaitingOnOptionSelection, Running }

		public VariableStorage VariableStorage { get; set; }
		public Library Library { get; } = new Library();
		public LineHandler LineHandler { get; set; }
		public OptionsHandler OptionsHandler { get; set; }
		public CommandHandler CommandHandler { get; set; }
		public NodeStartHandler NodeStartHandler { get; set; }
		public NodeCompleteHandler NodeCompleteHandler { get; set; }
		public DialogueCompleteHandler DialogueCompleteHandler { get; set; }

		readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
		readonly List<Value> stack = new List<Value>();
		readonly List<(OptionSet.Option option, int label)> options = new List<(OptionSet.Option, int)>();
		State state = State.Stopped;
		Node current;
		int pc;
		string pending_node;
		bool in_loop;
		int continue_calls;

		public Dialogue(VariableStorage variableStorage) => VariableStorage = variableStorage ?? new MemoryVariableStore();

		public bool IsActive => state != State.Stopped;
		public IEnumerable<string> NodeNames => nodes.Keys;

		public void AddProgram(Program program)
		{
			foreach (var node in program.Nodes.Values)
			{
				if (nodes.ContainsKey(node.Name))
					throw new InvalidOperationException("Duplicate Yarn node '" + node.Name + "'.");
				nodes.Add(node.Name, node);
			}
		}

		public void UnloadAll()
		{
			Stop();
			nodes.Clear();
		}

		public bool NodeExists(string nodeName) => nodeName != null && nodes.ContainsKey(nodeName);
		public IEnumerable<string> GetTagsForNode(string nodeName) => nodes.TryGetValue(nodeName, out Node n) ? n.Tags : Enumerable.Empty<string>();

		public void SetNode(string startNode = "Start")
		{
			if (!nodes.ContainsKey(startNode))
				throw new InvalidOperationException("No Yarn node named '" + startNode + "'.");
			options.Clear();
			pending_node = null;
			state = State.Suspended;
			Enter(startNode);
		}

		public void Continue()
		{
			if (state == State.WaitingOnOptionSelection)
				throw new InvalidOperationException("Select an option before continuing the dialogue.");
			if (current == null || state == State.Stopped)
				return;
			continue_calls++;
			state = State.Running;
			if (in_loop)
				return;
			in_loop = true;
			try
			{
				while (state == State.Running)
					Step();
			}
			finally
			{
				in_loop = false;
			}
		}

		public void SetSelectedOption(int selectedOptionID)
		{
			if (state != State.WaitingOnOptionSelection)
				throw new InvalidOperationException("The dialogue is not waiting for an option.");
			if (selectedOptionID < 0 || selectedOptionID >= options.Count)
				throw new ArgumentOutOfRangeException(nameof(selectedOptionID));
			var chosen = options[selectedOptionID];
			options.Clear();
			if (chosen.option.DestinationNode != null)
				pending_node = chosen.option.DestinationNode;
			else
				pc = chosen.label;
			state = State.Suspended;
		}

		public void Stop()
		{
			if (state != State.Stopped)
				Finish();
		}

		// Replaces {0}, {1}... in a string-table text with the line's substitutions.
		public static string ExpandSubstitutions(string text, IList<string> substitutions)
		{
			for (int i = 0; text != null && substitutions != null && i < substitutions.Count; i++)
				text = text.Replace("{" + i + "}", substitutions[i]);
			return text;
		}

		void Enter(string name)
		{
			current = nodes[name];
			pc = 0;
			stack.Clear();
			Deliver(() => NodeStartHandler?.Invoke(name));
		}

		void Finish()
		{
			state = State.Stopped;
			current = null;
			pending_node = null;
			stack.Clear();
			options.Clear();
			DialogueCompleteHandler?.Invoke();
		}

		void GoToNode(string name)
		{
			if (!nodes.ContainsKey(name))
				throw new InvalidOperationException("No Yarn node named '" + name + "' (from '" + current.Name + "').");
			string from = current.Name;
			Deliver(() => NodeCompleteHandler?.Invoke(from));
			Enter(name);
		}

		// A handler that returns PauseExecution suspends the VM unless it already called Continue().
		void Deliver(Func<HandlerExecutionType?> call)
		{
			int before = continue_calls;
			if (call() == HandlerExecutionType.PauseExecution && before == continue_calls && state == State.Running)
				state = State.Suspended;
		}

		Value Pop() => PopValues(1)[0];

		Value[] PopValues(int count)
		{
			var values = stack.GetRange(stack.Count - count, count).ToArray();
			stack.RemoveRange(stack.Count - count, count);
			return values;
		}

		string[] PopStrings(int count) => PopValues(count).Select(v => v.AsString).ToArray();

		void Step()
		{
			if (pending_node != null)
			{
				string next = pending_node;
				pending_node = null;
				GoToNode(next);
			}
			else if (pc >= current.Instructions.Count)
			{
				NodeCompleteHandler?.Invoke(current.Name);
				Finish();
			}
			else
				Execute(current.Instructions[pc++]);
		}

		void Execute(Instruction ins)
		{
			switch (ins.Op)
			{
				case Op.Line:
					var line = new Line(ins.Text, PopStrings(ins.Argument));
					Deliver(() => LineHandler?.Invoke(line));
					break;
				case Op.Command:
					var command = new Command(ExpandSubstitutions(ins.Text, PopStrings(ins.Argument)));
					Deliver(() => CommandHandler?.Invoke(command));
					break;
				case Op.AddOption:
					options.Add((new OptionSet.Option(new Line(ins.Text, PopStrings(ins.Argument)), ins.OptionDestination), ins.OptionLabel));
					break;
				case Op.ShowOptions:
					if (options.Count == 0)
						break;
					state = State.WaitingOnOptionSelection;
					OptionsHandler?.Invoke(new OptionSet(options.Select(o => o.option).ToArray()));
					break;
				case Op.PushNumber: stack.Add(new Value(ins.Number)); break;
				case Op.PushString: stack.Add(new Value(ins.Text ?? "")); break;
				case Op.PushBool: stack.Add(new Value(ins.Argument != 0)); break;
				case Op.PushNull: stack.Add(Value.NULL); break;
				case Op.PushVariable: stack.Add(VariableStorage.GetValue(ins.Text) ?? Value.NULL); break;
				case Op.StoreVariable: VariableStorage.SetValue(ins.Text, Pop()); break;
				case Op.CallFunction: stack.Add(Library.Call(ins.Text, PopValues(ins.Argument))); break;
				case Op.Operator:
					var b = Pop();
					stack.Add(ins.Text == "!" ? new Value(!b.AsBool) : ins.Text == "neg" ? new Value(-b.AsNumber) : Value.Apply(ins.Text, Pop(), b));
					break;
				case Op.Jump: pc = ins.Argument; break;
				case Op.JumpIfFalse: if (!Pop().AsBool) pc = ins.Argument; break;
				case Op.RunNode: GoToNode(ins.Text); break;
				case Op.Stop: pc = current.Instructions.Count; break;
			}
		}
	}
}
