// Stand-in for GenomeStudio: the host program, as far as a report plug-in needs it.
// Usage: mono GenomeStudio.exe <plug-in dll> <project folder>
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Illumina.GenomeStudio.Reports;

namespace Illumina.GenomeStudio
{
	#region ProgramClass
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			//load the plug-in and create its report
			ReportPlugin report = null;
			foreach (Type type in Assembly.LoadFrom(args[0]).GetTypes())
			{
				if (type.IsSubclassOf(typeof(ReportPlugin)) && !type.IsAbstract)
				{
					report = (ReportPlugin)Activator.CreateInstance(type);
				}
			}
			Console.WriteLine(report.Name + " " + report.Version + " by " + report.Author + ", " + report.Company + ", created " + report.CreateDate + ", interactive: " + report.Interactive);
			
			//show the report's options
			Form form = new Form();
			form.Text = report.Name;
			PropertyGrid grid = new PropertyGrid();
			grid.Dock = DockStyle.Fill;
			grid.SelectedObject = report.ReportProperties;
			form.Controls.Add(grid);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Dock = DockStyle.Bottom;
			form.Controls.Add(ok);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Dock = DockStyle.Bottom;
			form.Controls.Add(cancel);
			form.AcceptButton = ok;
			form.CancelButton = cancel;
			if (form.ShowDialog() != DialogResult.OK)
			{
				return 0;
			}
			
			//run the report on the project
			string projectDir = Path.GetFullPath(args[1]);
			string filename = Path.Combine(projectDir, report.Name + ".txt");
			try
			{
				report.GenerateReport(new Project(projectDir, filename));
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error: " + ex.Message);
				return 1;
			}
			Console.Write(File.ReadAllText(filename));
			return 0;
		}
	}
	#endregion ProgramClass
}
