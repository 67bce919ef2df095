// Stand-in for Yarn Spinner 1.x (Yarn.Compiler): compiles Yarn 1 source into a Program and a string table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Yarn.Compiler
{
	public struct StringInfo
	{
		public string text, nodeName, fileName;
		public int lineNumber;
	}

	public class ParseException : Exception
	{
		public int lineNumber;
		public ParseException(string message, int lineNumber = 0) : base(message) => this.lineNumber = lineNumber;
	}

	public static class Compiler
	{
		public static void CompileString(string text, string fileName, out Program program, out IDictionary<string, StringInfo> stringTable)
		{
			var compiler = new NodeCompiler(fileName ?? "input");
			program = compiler.CompileFile(text ?? "");
			stringTable = compiler.strings;
		}
	}

	class NodeCompiler
	{
		readonly string file;
		internal readonly Dictionary<string, StringInfo> strings = new Dictionary<string, StringInfo>();
		List<(int indent, string text, int number)> lines;
		List<Instruction> code;
		List<int> labels;
		string node_name;
		int pos, line_counter;

		internal NodeCompiler(string file) => this.file = file;

		ParseException Error(string message, int line) => new ParseException(file + ":" + line + ": " + message, line);

		internal Program CompileFile(string text)
		{
			var program = new Program();
			var raw = text.Replace("\r\n", "\n").Split('\n');
			int i = 0;
			while (true)
			{
				var headers = new Dictionary<string, string>();
				for (; i < raw.Length && raw[i].Trim() != "---"; i++)
				{
					string t = raw[i].Trim();
					if (t.Length == 0 || t.StartsWith("//") || t.StartsWith("#"))
						continue;
					int colon = t.IndexOf(':');
					if (colon < 0)
						throw Error("expected a 'key: value' header or '---', got '" + t + "'", i + 1);
					headers[t.Substring(0, colon).Trim()] = t.Substring(colon + 1).Trim();
				}
				if (i >= raw.Length)
					return headers.Count == 0 ? program : throw Error("node header without '---' body", i);
				if (!headers.TryGetValue("title", out string title) || title == "")
					throw Error("node has no title", i + 1);
				if (program.Nodes.ContainsKey(title))
					throw Error("duplicate node '" + title + "'", i + 1);
				lines = new List<(int, string, int)>();
				for (i++; i < raw.Length && raw[i].Trim() != "==="; i++)
				{
					string t = raw[i].Trim();
					if (t.Length > 0 && !t.StartsWith("//"))
						lines.Add((raw[i].TakeWhile(char.IsWhiteSpace).Sum(c => c == '\t' ? 4 : 1), t, i + 1));
				}
				if (i >= raw.Length)
					throw Error("node '" + title + "' has no '===' end", i);
				i++;
				var node = new Node { Name = title };
				if (headers.TryGetValue("tags", out string tags))
					node.Tags.AddRange(tags.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
				CompileNode(node);
				program.Nodes.Add(title, node);
			}
		}

		void CompileNode(Node node)
		{
			node_name = node.Name;
			code = node.Instructions;
			labels = new List<int>();
			pos = 0;
			line_counter = 0;
			Block(0);
			if (pos < lines.Count)
				throw Error("unexpected '" + lines[pos].text + "'", lines[pos].number);
			if (code.Any(c => c.Op == Op.AddOption))
				Emit(Op.ShowOptions);
			foreach (var c in code)
			{
				if (c.Op == Op.Jump || c.Op == Op.JumpIfFalse)
					c.Argument = labels[c.Argument];
				if (c.Op == Op.AddOption && c.OptionDestination == null)
					c.OptionLabel = labels[c.OptionLabel];
			}
		}

		void Emit(Op op, string s = null, int i = 0) => code.Add(new Instruction { Op = op, Text = s, Argument = i });

		int NewLabel()
		{
			labels.Add(-1);
			return labels.Count - 1;
		}

		void Mark(int label) => labels[label] = code.Count;

		// The word after "<<" when the whole line is one <<...>> statement.
		static string Keyword(string t, out string rest)
		{
			rest = null;
			if (!t.StartsWith("<<") || !t.EndsWith(">>") || t.IndexOf(">>", StringComparison.Ordinal) != t.Length - 2)
				return null;
			string inner = t.Substring(2, t.Length - 4).Trim();
			int space = inner.IndexOfAny(new[] { ' ', '\t', '(' });
			rest = space < 0 ? "" : inner.Substring(space).Trim();
			return space < 0 ? inner : inner.Substring(0, space);
		}

		void Block(int min_indent)
		{
			while (pos < lines.Count)
			{
				var l = lines[pos];
				string kw = Keyword(l.text, out string rest);
				if (l.indent < min_indent || kw == "elseif" || kw == "else" || kw == "endif")
					return;
				if (l.text.StartsWith("->"))
				{
					ShortcutGroup(l.indent);
					continue;
				}
				pos++;
				if (kw == "if")
					If(rest, l.number, min_indent);
				else if (kw != null)
					Statement(kw, rest, l.text, l.number);
				else if (l.text.StartsWith("[["))
					Options(l.text, l.number);
				else
					TextLine(l.text, l.number);
			}
		}

		void If(string condition, int number, int min_indent)
		{
			int end = NewLabel();
			string kw = "if";
			while (kw == "if" || kw == "elseif")
			{
				Expression(condition, number);
				int next = NewLabel();
				Emit(Op.JumpIfFalse, null, next);
				Block(min_indent);
				Emit(Op.Jump, null, end);
				Mark(next);
				kw = NextKeyword(out condition, ref number);
			}
			if (kw == "else")
			{
				Block(min_indent);
				kw = NextKeyword(out _, ref number);
			}
			if (kw != "endif")
				throw Error("<<if>> without <<endif>>", number);
			Mark(end);
		}

		string NextKeyword(out string rest, ref int number)
		{
			rest = null;
			if (pos >= lines.Count)
				return null;
			number = lines[pos].number;
			return Keyword(lines[pos++].text, out rest);
		}

		void Statement(string kw, string rest, string text, int number)
		{
			switch (kw)
			{
				case "set":
					var m = Regex.Match(rest, @"^(\$[\w.]+)\s*(to\b|=|\+=|-=|\*=|/=)\s*(.+)$");
					if (!m.Success)
						throw Error("expected <<set $variable to expression>>", number);
					string op = m.Groups[2].Value;
					bool compound = op.Length == 2 && op != "to";
					if (compound)
						Emit(Op.PushVariable, m.Groups[1].Value);
					Expression(m.Groups[3].Value, number);
					if (compound)
						Emit(Op.Operator, op.Substring(0, 1));
					Emit(Op.StoreVariable, m.Groups[1].Value);
					break;
				case "stop": Emit(Op.Stop); break;
				case "jump": Emit(Op.RunNode, rest); break;
				default:
					string body = text.Substring(2, text.Length - 4).Trim();
					Emit(Op.Command, Substitute(body, number, out int count), count);
					break;
			}
		}

		void Options(string text, int number)
		{
			string id = Tags(ref text);
			foreach (Match m in Regex.Matches(text, @"\[\[(.*?)\]\]"))
			{
				string inner = m.Groups[1].Value;
				int bar = inner.LastIndexOf('|');
				if (bar < 0)
				{
					Emit(Op.RunNode, inner.Trim());
					continue;
				}
				string option_text = inner.Substring(0, bar).Trim();
				var ins = new Instruction { Op = Op.AddOption, OptionDestination = inner.Substring(bar + 1).Trim() };
				ins.Text = AddString(option_text, id, number, out ins.Argument);
				id = null;
				code.Add(ins);
			}
		}

		void ShortcutGroup(int indent)
		{
			int end = NewLabel();
			while (pos < lines.Count && lines[pos].indent == indent && lines[pos].text.StartsWith("->"))
			{
				var l = lines[pos++];
				string text = l.text.Substring(2).Trim();
				string id = Tags(ref text);
				int skip = NewLabel(), body = NewLabel();
				var cond = Regex.Match(text, @"<<\s*if\s+(.*)>>\s*$");
				if (cond.Success)
				{
					text = text.Substring(0, cond.Index).Trim();
					Expression(cond.Groups[1].Value, l.number);
					Emit(Op.JumpIfFalse, null, skip);
				}
				var ins = new Instruction { Op = Op.AddOption, OptionLabel = body };
				ins.Text = AddString(text, id, l.number, out ins.Argument);
				code.Add(ins);
				Mark(skip);
				int next = NewLabel();
				Emit(Op.Jump, null, next);
				Mark(body);
				Block(indent + 1);
				Emit(Op.Jump, null, end);
				Mark(next);
			}
			Emit(Op.ShowOptions);
			Mark(end);
		}

		void TextLine(string text, int number)
		{
			string id = Tags(ref text);
			string line_id = AddString(text, id, number, out int count);
			Emit(Op.Line, line_id, count);
		}

		// Strips trailing #hashtags; returns the #line: id if there is one.
		static string Tags(ref string text)
		{
			string id = null;
			Match m;
			while ((m = Regex.Match(text, @"(^|\s)#([^\s#]+)\s*$")).Success)
			{
				if (m.Groups[2].Value.StartsWith("line:"))
					id = m.Groups[2].Value;
				text = text.Substring(0, m.Index).TrimEnd();
			}
			return id;
		}

		string AddString(string text, string id, int number, out int substitutions)
		{
			text = Substitute(text, number, out substitutions);
			id = id ?? "line:" + file + "-" + node_name + "-" + line_counter++;
			if (strings.ContainsKey(id))
				throw Error("duplicate line id '" + id + "'", number);
			strings.Add(id, new StringInfo { text = text, nodeName = node_name, lineNumber = number, fileName = file });
			return id;
		}

		// Compiles each {expression} to push its value and leaves {0}, {1}... in its place.
		string Substitute(string text, int number, out int count)
		{
			int n = 0;
			text = Regex.Replace(text, @"\{([^{}]*)\}", m =>
			{
				Expression(m.Groups[1].Value, number);
				return "{" + n++ + "}";
			});
			count = n;
			return text;
		}

		// ---- expressions: precedence climbing straight to stack instructions ----

		static readonly Dictionary<string, string> word_ops = new Dictionary<string, string>
		{
			{ "and", "&&" }, { "or", "||" }, { "xor", "^" }, { "not", "!" }, { "is", "==" }, { "eq", "==" }, { "neq", "!=" },
			{ "gt", ">" }, { "lt", "<" }, { "gte", ">=" }, { "lte", "<=" },
		};
		static readonly Regex token_regex = new Regex(@"\s*(?:(\d+(?:\.\d+)?|\.\d+)|""((?:[^""\\]|\\.)*)""|(\$[\w.]+)|([A-Za-z_][\w.]*)|(==|!=|<=|>=|&&|\|\||[-+*/%<>!(),^]))");
		List<(char kind, string text)> tokens;
		int tok;
		int expr_line;

		void Expression(string source, int number)
		{
			tokens = new List<(char, string)>();
			expr_line = number;
			int at = 0;
			while (at < source.Length && source.Substring(at).Trim().Length > 0)
			{
				var m = token_regex.Match(source, at);
				if (!m.Success || m.Index != at)
					throw Error("can't read expression '" + source + "'", number);
				at += m.Length;
				if (m.Groups[1].Success) tokens.Add(('n', m.Groups[1].Value));
				else if (m.Groups[2].Success) tokens.Add(('s', Regex.Unescape(m.Groups[2].Value)));
				else if (m.Groups[3].Success) tokens.Add(('v', m.Groups[3].Value));
				else if (m.Groups[4].Success) tokens.Add(word_ops.TryGetValue(m.Groups[4].Value, out string op) ? ('o', op) : ('i', m.Groups[4].Value));
				else tokens.Add(('o', m.Groups[5].Value));
			}
			tok = 0;
			Binary(0);
			if (tok < tokens.Count)
				throw Error("unexpected '" + tokens[tok].text + "' in expression '" + source + "'", number);
		}

		static readonly string[][] levels =
		{
			new[] { "||", "^" }, new[] { "&&" }, new[] { "==", "!=" }, new[] { "<", ">", "<=", ">=" }, new[] { "+", "-" }, new[] { "*", "/", "%" },
		};

		bool Accept(string op)
		{
			bool found = tok < tokens.Count && tokens[tok].kind == 'o' && tokens[tok].text == op;
			tok += found ? 1 : 0;
			return found;
		}

		void Binary(int level)
		{
			if (level == levels.Length)
			{
				Unary();
				return;
			}
			Binary(level + 1);
			while (tok < tokens.Count && tokens[tok].kind == 'o' && levels[level].Contains(tokens[tok].text))
			{
				string op = tokens[tok++].text;
				Binary(level + 1);
				Emit(Op.Operator, op);
			}
		}

		void Unary()
		{
			string op = Accept("-") ? "neg" : Accept("!") ? "!" : null;
			if (op == null)
				Primary();
			else
			{
				Unary();
				Emit(Op.Operator, op);
			}
		}

		void Primary()
		{
			if (tok >= tokens.Count)
				throw Error("expression ends too early", expr_line);
			var t = tokens[tok++];
			switch (t.kind)
			{
				case 'n': code.Add(new Instruction { Op = Op.PushNumber, Number = float.Parse(t.text, CultureInfo.InvariantCulture) }); return;
				case 's': Emit(Op.PushString, t.text); return;
				case 'v': Emit(Op.PushVariable, t.text); return;
				case 'i':
					if (t.text == "true" || t.text == "false") { Emit(Op.PushBool, null, t.text == "true" ? 1 : 0); return; }
					if (t.text == "null") { Emit(Op.PushNull); return; }
					if (!Accept("("))
						throw Error("unknown word '" + t.text + "' in expression", expr_line);
					int count = 0;
					if (!Accept(")"))
					{
						do { Binary(0); count++; } while (Accept(","));
						if (!Accept(")"))
							throw Error("missing ')' after arguments of " + t.text, expr_line);
					}
					Emit(Op.CallFunction, t.text, count);
					return;
				default:
					if (t.text != "(")
						throw Error("unexpected '" + t.text + "' in expression", expr_line);
					Binary(0);
					if (!Accept(")"))
						throw Error("missing ')'", expr_line);
					return;
			}
		}
	}
}
