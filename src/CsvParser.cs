/*
 * Parses CSV text one line at a time into records of string fields, keeping state between calls so
 * that a quoted field can span lines.
 */
using UnityEngine;
using System.Collections.Generic;

public class CsvParser {

	private bool insideQuotation = false;
	
	private readonly List<List<string>> entries = new List<List<string>>();
	private string currentEntry = string.Empty;
	
	public List<List<string>> Entries
	{
		get { return entries; }
	}
	
	/// <summary>
	/// Inside quotes, commas are kept as text, and each quote toggles the mode, so a doubled quote
	/// adds no character. An unfinished quote at the end of a line appends a newline, and the next
	/// line continues the same record.
	/// </summary>
	public void ScanNextLine(string line)
	{
		if (!insideQuotation )
		{
			this.entries.Add(new List<string>());
		}
		
		foreach (char currentChar in line)
		{
			if (this.insideQuotation)
			{
				if (currentChar == '"')
				{
					this.insideQuotation = false;
					
					continue;
				}
				else
				{
					this.currentEntry += currentChar;
				}
			}
			else
			{
				if (currentChar == ',')
				{
					this.entries[this.entries.Count - 1].Add(this.currentEntry);
					this.currentEntry = string.Empty;
				}
				else if (currentChar == '"')
				{
					this.insideQuotation = true;
				}
				else
				{
					this.currentEntry += currentChar;
				}
			}
		}
		
		if (!this.insideQuotation)
		{
			this.entries[this.entries.Count - 1].Add(this.currentEntry);
			currentEntry = string.Empty;
		}
		else
		{
			this.currentEntry += "\n";
		}
	}
}
