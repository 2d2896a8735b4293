// Stand-in for GenomeStudio: the project data that the host program hands to a report plug-in,
// read from the project folder, where each table is a tab-delimited file "<table name>.txt"
// whose first line holds the column headers. A header "<super column>.<sub column>" is a sub column.
using System;
using System.Collections.Generic;
using System.IO;
using Illumina.GenomeStudio.Reports;

namespace Illumina.GenomeStudio
{
	#region ProjectClass
	public class Project : IReportInformation, IGenomeStudioTable, ISampleTable
	{
		#region MemberVariables
		
		private string projectDir;
		private string filename;
		private Dictionary<string, List<string[]>> tables = new Dictionary<string, List<string[]>>();
		#endregion MemberVariables
		
		#region Constructors
		
		public Project(string projectDir, string filename)
		{
			this.projectDir = projectDir;
			this.filename = filename;
		}
		#endregion Constructors
		
		#region IReportInformation
		
		public string Filename
		{
			get
			{
				return filename;
			}
		}
		
		public int NumberOfSamples
		{
			get
			{
				return NumberOfRows("Samples Table");
			}
		}
		
		public bool SampleIncluded(int sample)
		{
			return Included("Samples Table", sample);
		}
		
		public bool SNPIncluded(int row)
		{
			return Included("SNP Table", row);
		}
		
		public IGenomeStudioTable GetTableInformation()
		{
			return this;
		}
		
		public ISampleTable GetSampleTableInformation()
		{
			return this;
		}
		
		public IGenomeStudioTable GetFullDataTableInformation()
		{
			return this;
		}
		
		public void UpdateProgressMessage(string message)
		{
			Console.WriteLine(message);
		}
		
		public void UpdateProgressPercent(int percent)
		{
			Console.WriteLine(percent + "%");
		}
		#endregion IReportInformation
		
		#region IGenomeStudioTable
		
		public int NumberOfRows(string table)
		{
			return Lines(table).Count - 1;
		}
		
		public int IndependentColumnIndex(string table, string column)
		{
			return Array.IndexOf(Lines(table)[0], column);
		}
		
		public object IndependentColumnValue(string table, int row, int column)
		{
			return Lines(table)[row + 1][column];
		}
		
		public string[] SuperColumnNames(string table)
		{
			List<string> names = new List<string>();
			foreach (string header in Lines(table)[0])
			{
				int dot = header.LastIndexOf('.');
				if (dot != -1 && !names.Contains(header.Substring(0, dot)))
				{
					names.Add(header.Substring(0, dot));
				}
			}
			return names.ToArray();
		}
		
		public int SuperColumnIndex(string table, string superColumn)
		{
			return Array.IndexOf(SuperColumnNames(table), superColumn);
		}
		
		public int SubColIndex(string table, string subColumn)
		{
			return SubColumnNames(table).IndexOf(subColumn);
		}
		
		public object SubColumnValue(string table, int row, int superColumn, int subColumn)
		{
			string header = SuperColumnNames(table)[superColumn] + "." + SubColumnNames(table)[subColumn];
			return IndependentColumnValue(table, row, IndependentColumnIndex(table, header));
		}
		#endregion IGenomeStudioTable
		
		#region ISampleTable
		
		public object GetSampleData(int sample, string column)
		{
			return IndependentColumnValue("Samples Table", sample, IndependentColumnIndex("Samples Table", column));
		}
		#endregion ISampleTable
		
		#region Helpers
		
		private List<string[]> Lines(string table)
		{
			if (!tables.ContainsKey(table))
			{
				List<string[]> lines = new List<string[]>();
				foreach (string line in File.ReadAllLines(Path.Combine(projectDir, table + ".txt")))
				{
					lines.Add(line.Split('\t'));
				}
				tables.Add(table, lines);
			}
			return tables[table];
		}
		
		//the sub columns of the first super column, which every super column repeats
		private List<string> SubColumnNames(string table)
		{
			string prefix = SuperColumnNames(table)[0] + ".";
			List<string> names = new List<string>();
			foreach (string header in Lines(table)[0])
			{
				if (header.StartsWith(prefix) && header.LastIndexOf('.') == prefix.Length - 1)
				{
					names.Add(header.Substring(prefix.Length));
				}
			}
			return names;
		}
		
		//a row is excluded when the table's optional Excluded column reads True
		private bool Included(string table, int row)
		{
			int index = IndependentColumnIndex(table, "Excluded");
			return index == -1 || Lines(table)[row + 1][index] != "True";
		}
		#endregion Helpers
	}
	#endregion ProjectClass
}
