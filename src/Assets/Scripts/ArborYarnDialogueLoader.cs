using System.Collections.Generic;
using System.Linq;

using System;
using System.IO;


using Yarn;
using Yarn.Compiler;

using Google.Protobuf;

using UnityEngine;

public class ArborYarnDialogueLoader {
	/// <summary>
	/// Static and never cleared, so it holds node names from every file compiled so far.
	/// </summary>
	private static HashSet<string> loaded_node_names = new HashSet<string>();

	public static bool DoesNodeExist (string node_name) {
		return loaded_node_names.Contains(node_name);
	}

	public static void DebugPrintAllNodes () {
	}

	/// <summary>
	/// Creates a compiled yarn file that can be ran by YarnProject.
	/// </summary>
	public static YarnProgram ProcessYarnText (string yarn_file_text) {
		var text = yarn_file_text;
		YarnProgram processed_file = ScriptableObject.CreateInstance<YarnProgram>();

		// Compile the source string into a compiled program, and get the string
		// table from it
		try {
			Yarn.Program program_buffer;
			IDictionary<string, StringInfo> strings_table_buffer;
			// A ParseException returns null below; other exceptions propagate to the caller.
			Compiler.CompileString(text, null, out program_buffer, out strings_table_buffer);

			// Store the names of all loaded nodes
			foreach (string dialog_name in program_buffer.Nodes.Keys) {
				loaded_node_names.Add(dialog_name);
			}

			using (var memory_stream = new MemoryStream()) {
				using (var output_stream = new CodedOutputStream(memory_stream)) {
					// Serialize the compiled program to bytes
					program_buffer.WriteTo(output_stream);
					// Flushes buffered bytes into the memory stream before ToArray reads it.
					output_stream.Flush();

					// Get the serialized data as a byte array, so we can use it in the
					// Unity inspector
					byte[] serialized_raw_program = memory_stream.ToArray();

					// Store the serialized program into the asset object
					processed_file.compiledProgram = serialized_raw_program;

					string raw_string_file = "";

					// Now, put the string table into csv form, and give it to the asset.
					if (strings_table_buffer.Count > 0) {
						// The header and asset are made only when the table has entries; an empty
						// table leaves baseLocalisationStringTable unset.
						raw_string_file += "id,text,file,node,lineNumber\n";
						foreach (var entry in strings_table_buffer.Select(x => new { id = x.Key, text = x.Value.text, file = x.Value.fileName, node = x.Value.nodeName, lineNumber = x.Value.lineNumber })) {
							// Fill dictionary with data
							string line_id = entry.id;
							ArborDialogueData.strings.Add(line_id, entry.text);

							// Put data into csv
							raw_string_file += entry.id + ",";

							string entry_text = entry.text;

							// Quotes are doubled and the field then quoted, e.g. He said "hi"
							// becomes "He said ""hi""".
							entry_text = entry_text.Replace("\"", "\"\""); // Escape any quotes in the text

							// Enclose the text field in quotes if there's a comma, quote or line break in it
							if (entry_text.Contains(",") || entry_text.Contains("\"") || entry_text.Contains("\n") || entry_text.Contains("\r")) {
								entry_text = "\"" + entry_text + "\",";
							} else {
								entry_text += ",";
							}

							raw_string_file += entry_text;
							// File and node names are written without quoting.
							raw_string_file += entry.file + ",";
							raw_string_file += entry.node + ",";
							raw_string_file += entry.lineNumber + "\n";
						}

						// Create text asset from raw string data
						TextAsset text_asset = new TextAsset(raw_string_file);

						// Give string data to the asset
						processed_file.baseLocalisationStringTable = text_asset;
					}
				}
			}
		} catch (ParseException e) {
			ArborDebug.LogError("Failed to compile yarn file with error [" + e.Message + "]");
			return null;
		}

		return processed_file;
	}
}
