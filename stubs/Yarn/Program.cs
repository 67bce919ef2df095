// Stand-in for Yarn Spinner 1.x: compiled Program (protobuf-wrapped JSON of its nodes), Line, OptionSet, Command.
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using Newtonsoft.Json;

namespace Yarn
{
	/// <summary>
	/// Unlike Yarn Spinner's Program, a protobuf message of nodes and instructions, this keeps the
	/// nodes as one JSON string, so neither reads the other's bytes.
	/// </summary>
	public class Program
	{
		public Dictionary<string, Node> Nodes { get; } = new Dictionary<string, Node>();
		public static ProgramParser Parser { get; } = new ProgramParser();

		static readonly JsonSerializerSettings json_settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore };

		// Field 1, length-delimited: the nodes as JSON.
		public void WriteTo(CodedOutputStream output)
		{
			output.WriteTag(1, WireFormat.WireType.LengthDelimited);
			output.WriteString(JsonConvert.SerializeObject(Nodes.Values.ToList(), json_settings));
		}

		public class ProgramParser
		{
			public Program ParseFrom(byte[] data)
			{
				var program = new Program();
				var input = new CodedInputStream(data);
				uint tag;
				while ((tag = input.ReadTag()) != 0)
				{
					if (WireFormat.GetTagFieldNumber(tag) != 1)
						input.SkipLastField();
					else
						foreach (var node in JsonConvert.DeserializeObject<List<Node>>(input.ReadString(), json_settings))
							program.Nodes[node.Name] = node;
				}
				return program;
			}
		}
	}

	public class Node
	{
		public string Name;
		public List<string> Tags = new List<string>();
		[JsonProperty] internal List<Instruction> Instructions = new List<Instruction>();
	}

	internal enum Op { Line, AddOption, ShowOptions, Command, PushNumber, PushString, PushBool, PushNull, PushVariable, StoreVariable, CallFunction, Operator, Jump, JumpIfFalse, RunNode, Stop }

	// Text: a line or string id, a name or an operator; Argument: a jump target, an argument or substitution count, or a bool.
	internal class Instruction
	{
		public Op Op;
		public string Text, OptionDestination;
		public int Argument, OptionLabel;
		public float Number;
	}

	public struct Line
	{
		public string ID;
		public string[] Substitutions;
		public Line(string id, string[] substitutions = null) => (ID, Substitutions) = (id, substitutions ?? Array.Empty<string>());
	}

	public struct OptionSet
	{
		public Option[] Options { get; }
		public OptionSet(Option[] options) => Options = options;

		public struct Option
		{
			public Line Line { get; }
			// The node this option runs, or null for a shortcut option (which continues in the same node).
			public string DestinationNode { get; }
			public Option(Line line, string destinationNode) => (Line, DestinationNode) = (line, destinationNode);
		}
	}

	public struct Command
	{
		public string Text { get; }
		public Command(string text) => Text = text;
	}
}
