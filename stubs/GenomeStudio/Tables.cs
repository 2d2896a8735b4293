// Stand-in for GenomeStudio: the table types that the host program hands to its plug-ins.
namespace Illumina.GenomeStudio
{
	#region IGenomeStudioTableInterface
	public interface IGenomeStudioTable
	{
		int NumberOfRows(string table);
		int IndependentColumnIndex(string table, string column);
		object IndependentColumnValue(string table, int row, int column);
		string[] SuperColumnNames(string table);
		int SuperColumnIndex(string table, string superColumn);
		int SubColIndex(string table, string subColumn);
		object SubColumnValue(string table, int row, int superColumn, int subColumn);
	}
	#endregion
	
	#region ISampleTableInterface
	public interface ISampleTable
	{
		object GetSampleData(int sample, string column);
	}
	#endregion
}
