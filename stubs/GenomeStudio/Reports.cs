// Stand-in for GenomeStudio: the report plug-in types that the host program hands to its plug-ins.
namespace Illumina.GenomeStudio.Reports
{
	#region ReportPluginClass
	public abstract class ReportPlugin
	{
		public abstract object ReportProperties { get; set; }
		public abstract string Name { get; }
		public abstract string Author { get; }
		public abstract string Company { get; }
		public abstract string Version { get; }
		public abstract string CreateDate { get; }
		public abstract bool Interactive { get; }
		public abstract void GenerateReport(IReportInformation reportData);
	}
	#endregion
	
	#region IReportInformationInterface
	public interface IReportInformation
	{
		string Filename { get; }
		int NumberOfSamples { get; }
		bool SampleIncluded(int sample);
		bool SNPIncluded(int row);
		IGenomeStudioTable GetTableInformation();
		ISampleTable GetSampleTableInformation();
		IGenomeStudioTable GetFullDataTableInformation();
		void UpdateProgressMessage(string message);
		void UpdateProgressPercent(int percent);
	}
	#endregion
}
