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
		private Dictionary<string, Table> tables = new Dictionary<string, Table>();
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
			return Get(table).rows.Count;
		}
		
		public int IndependentColumnIndex(string table, string column)
		{
			int index;
			return Get(table).columns.TryGetValue(column, out index) ? index : -1;
		}
		
		public object IndependentColumnValue(string table, int row, int column)
		{
			return Get(table).rows[row][column];
		}
		
		public string[] SuperColumnNames(string table)
		{
			return Get(table).superColumns.ToArray();
		}
		
		public int SuperColumnIndex(string table, string superColumn)
		{
			return Get(table).superColumns.IndexOf(superColumn);
		}
		
		public int SubColIndex(string table, string subColumn)
		{
			return Get(table).subColumns.IndexOf(subColumn);
		}
		
		public object SubColumnValue(string table, int row, int superColumn, int subColumn)
		{
			Table t = Get(table);
			return t.rows[row][t.columns[t.superColumns[superColumn] + "." + t.subColumns[subColumn]]];
		}
		#endregion IGenomeStudioTable
		
		#region ISampleTable
		
		public object GetSampleData(int sample, string column)
		{
			return IndependentColumnValue("Samples Table", sample, IndependentColumnIndex("Samples Table", column));
		}
		#endregion ISampleTable
		
		#region Helpers
		
		private Table Get(string table)
		{
			if (!tables.ContainsKey(table))
			{
				tables.Add(table, new Table(Path.Combine(projectDir, table + ".txt")));
			}
			return tables[table];
		}
		
		//a row is excluded when the table's optional Excluded column reads True
		private bool Included(string table, int row)
		{
			int index = IndependentColumnIndex(table, "Excluded");
			return index == -1 || Get(table).rows[row][index] != "True";
		}
		#endregion Helpers
		
		#region TableClass
		
		//a table's rows, with its columns looked up once when it is read
		private class Table
		{
			public List<string[]> rows = new List<string[]>();
			public Dictionary<string, int> columns = new Dictionary<string, int>();
			public List<string> superColumns = new List<string>();
			//the sub columns of the first super column, which every super column repeats
			public List<string> subColumns = new List<string>();
			
			public Table(string path)
			{
				string[] lines = File.ReadAllLines(path);
				string[] headers = lines[0].Split('\t');
				for (int i = 0; i < headers.Length; i++)
				{
					columns[headers[i]] = i;
					int dot = headers[i].LastIndexOf('.');
					if (dot != -1)
					{
						string superColumn = headers[i].Substring(0, dot);
						if (!superColumns.Contains(superColumn))
						{
							superColumns.Add(superColumn);
						}
						if (superColumns.Count == 1)
						{
							subColumns.Add(headers[i].Substring(dot + 1));
						}
					}
				}
				for (int i = 1; i < lines.Length; i++)
				{
					rows.Add(lines[i].Split('\t'));
				}
			}
		}
		#endregion TableClass
	}
	#endregion ProjectClass
}
