// Stand-in for Yarn Spinner 1.x: Value, variable storage and the function library.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Yarn
{
	public class Value
	{
		public enum Type { Number, String, Bool, Null }

		public static readonly Value NULL = new Value(null);

		public Type type { get; }
		readonly float number;
		readonly string text;
		readonly bool boolean;

		public Value(object value)
		{
			switch (value)
			{
				case null: type = Type.Null; break;
				case Value v: type = v.type; number = v.number; text = v.text; boolean = v.boolean; break;
				case string s: type = Type.String; text = s; break;
				case bool b: type = Type.Bool; boolean = b; break;
				case IConvertible c: type = Type.Number; number = c.ToSingle(CultureInfo.InvariantCulture); break;
				default: throw new ArgumentException("Yarn values can't hold a " + value.GetType().Name);
			}
		}

		public float AsNumber => type switch
		{
			Type.Number => number,
			Type.String => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f,
			Type.Bool => boolean ? 1f : 0f,
			_ => 0f,
		};

		public bool AsBool => type switch
		{
			Type.Number => number != 0f && !float.IsNaN(number),
			Type.String => !string.IsNullOrEmpty(text),
			Type.Bool => boolean,
			_ => false,
		};

		public string AsString => type switch
		{
			Type.Number => number.ToString(CultureInfo.InvariantCulture),
			Type.String => text,
			Type.Bool => boolean ? "True" : "False",
			_ => "null",
		};

		public override string ToString() => AsString;
		public override bool Equals(object obj) => obj is Value v && Compare(this, v) == 0;
		public override int GetHashCode() => AsString.GetHashCode();

		// Same types compare natively; a string on either side compares as text; otherwise as numbers.
		internal static int Compare(Value a, Value b)
		{
			if (a.type == b.type && a.type == Type.String || a.type != b.type && (a.type == Type.String || b.type == Type.String))
				return string.CompareOrdinal(a.AsString, b.AsString);
			return a.AsNumber.CompareTo(b.AsNumber);
		}

		/// <summary>
		/// Operators are applied through this internal method, while Yarn Spinner's Value overloads
		/// the C# arithmetic and comparison operators, which this stub does not define.
		/// </summary>
		internal static Value Apply(string op, Value a, Value b) => op switch
		{
			"+" => a.type == Type.String || b.type == Type.String ? new Value(a.AsString + b.AsString) : new Value(a.AsNumber + b.AsNumber),
			"-" => new Value(a.AsNumber - b.AsNumber),
			"*" => new Value(a.AsNumber * b.AsNumber),
			"/" => new Value(a.AsNumber / b.AsNumber),
			"%" => new Value(a.AsNumber % b.AsNumber),
			"==" => new Value(Compare(a, b) == 0),
			"!=" => new Value(Compare(a, b) != 0),
			"<" => new Value(Compare(a, b) < 0),
			">" => new Value(Compare(a, b) > 0),
			"<=" => new Value(Compare(a, b) <= 0),
			">=" => new Value(Compare(a, b) >= 0),
			"&&" => new Value(a.AsBool && b.AsBool),
			"||" => new Value(a.AsBool || b.AsBool),
			"^" => new Value(a.AsBool ^ b.AsBool),
			_ => throw new InvalidOperationException("Unknown operator " + op),
		};
	}

	public interface VariableStorage
	{
		void SetValue(string variableName, Value value);
		Value GetValue(string variableName);
	}

	public class MemoryVariableStore : VariableStorage
	{
		readonly Dictionary<string, Value> variables = new Dictionary<string, Value>();

		public void SetValue(string variableName, Value value) => variables[variableName] = value ?? Value.NULL;
		public Value GetValue(string variableName) => variables.TryGetValue(variableName, out Value v) ? v : Value.NULL;
	}

	public class Library
	{
		readonly Dictionary<string, (int count, Func<Value[], object> body)> functions = new Dictionary<string, (int, Func<Value[], object>)>();

		// parameterCount -1 accepts any number of arguments.
		public void RegisterFunction(string name, int parameterCount, Func<Value[], object> implementation)
		{
			functions[name] = (parameterCount, implementation);
		}

		internal Value Call(string name, Value[] parameters)
		{
			if (!functions.TryGetValue(name, out var f))
				throw new InvalidOperationException("Yarn function '" + name + "' is not registered.");
			if (f.count >= 0 && f.count != parameters.Length)
				throw new InvalidOperationException("Yarn function '" + name + "' takes " + f.count + " parameters, got " + parameters.Length + ".");
			return new Value(f.body(parameters));
		}
	}
}
