using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Illumina.GenomeStudio;
using Xunit;

namespace HaploviewInputReport.Tests
{
	#region TestsClass
	public class HaploviewInputReportTests
	{
		#region Tests
		
		[Fact]
		public void OptionsOfTheLastRunComeBack()
		{
			HaploviewInputReportProperties options = Options(new HaploviewInputReport());
			options.ProbeName = "rs2";
			options.Chromosome = "X";
			options.ChrPosition = "1500";
			options.RegionWidthInKb = 40;
			options.PedigreeFile = "families.txt";
			options.UseTabDelimited = true;
			options.NotifyAboutMissingSamples = true;
			options.SaveHistoryInRegistry();
			
			HaploviewInputReportProperties next = Options(new HaploviewInputReport());
			Assert.Equal("rs2", next.ProbeName);
			Assert.Equal("X", next.Chromosome);
			Assert.Equal("1500", next.ChrPosition);
			Assert.Equal(40, next.RegionWidthInKb);
			Assert.Equal(options.PedigreeFile, next.PedigreeFile);
			Assert.True(next.UseTabDelimited);
			Assert.True(next.NotifyAboutMissingSamples);
			Assert.Equal(HaploviewInputReportProperties.chromosomeArray, TypeDescriptor.GetProperties(next)["Chromosome"].Converter.GetStandardValues());
		}
		
		[Fact]
		public void PerformChecksStopsTheReportWithoutTheProgram()
		{
			HaploviewInputReport report = NewReport(String.Empty);
			Exception ex = Assert.Throws<Exception>(() => report.GenerateReport(null));
			Assert.Contains("ExePath setting is currently blank", ex.Message);
			Assert.Contains(Options(report).configPath, ex.Message);
			
			report = NewReport(Path.Combine(NewFolder(), "haploview"));
			ex = Assert.Throws<Exception>(() => report.GenerateReport(null));
			Assert.Contains("not present at: " + Options(report).ExePath, ex.Message);
			Assert.Contains(Options(report).configPath, ex.Message);
		}
		
		[Fact]
		public void ReportWritesHaploviewInputAndStartsHaploview()
		{
			string recorder = Path.Combine(NewFolder(), "haploview");
			File.WriteAllText(recorder, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.args\"\n");
			Process.Start("chmod", "+x \"" + recorder + "\"").WaitForExit();
			
			//by probe name, space-delimited, each sample its own family
			HaploviewInputReport report = NewReport(recorder);
			Options(report).ProbeName = "rs1";
			TextWriter stdout = Console.Out;
			StringWriter progress = new StringWriter();
			Console.SetOut(progress);
			string haploviewDir = Path.Combine(Run(report), "Haploview");
			Console.SetOut(stdout);
			//S2 is excluded, so the third sample is the second of four
			Assert.Contains("Analyzing sample: 2 of 4" + Environment.NewLine + "25%", progress.ToString());
			string ped = Path.Combine(haploviewDir, "ExampleProject.ped");
			string info = Path.Combine(haploviewDir, "ExampleProject.info");
			Assert.Equal(new string[] {"1 S1 0 0 1 0 A A T C", "2 S3 0 0 2 0 A G C C", "3 S4 0 0 0 0 G G T T", "4 S5 0 0 1 0 0 0 T C"}, File.ReadAllLines(ped));
			Assert.Equal(new string[] {"rs1\t1000000", "rs2\t1020000"}, File.ReadAllLines(info));
			Assert.Contains("File: " + ped, File.ReadAllText(Path.Combine(haploviewDir, "..", "Haploview Input Report.txt")));
			string args = recorder + ".args";
			for (int i = 0; i < 100 && !File.Exists(args); i++)
			{
				Thread.Sleep(100);
			}
			Assert.Equal(new string[] {"-pedfile", ped, "-info", info}, File.ReadAllLines(args));
			
			report.GenerateDatFile();
			Assert.Equal(new string[] {"M\trs1", "M\trs2", "M\trs4", "M\trs5"}, File.ReadAllLines(Path.Combine(haploviewDir, "ExampleProject.dat")));
			
			//by chromosome and position, tab-delimited, with the pedigree file, which leaves S5 out, here ending in a blank line
			string example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExampleProject");
			File.WriteAllText(Path.Combine(example, "pedigree with a blank line.txt"), File.ReadAllText(Path.Combine(example, "pedigree.txt")) + "\n");
			report = NewReport(recorder);
			Options(report).Chromosome = "7";
			Options(report).ChrPosition = "1000000";
			Options(report).PedigreeFile = "pedigree with a blank line.txt";
			Options(report).UseTabDelimited = true;
			ped = Path.Combine(Run(report), "Haploview", "ExampleProject.ped");
			Assert.Equal(new string[] {"FAM1\tS1\t0\t0\t1\t2\tA\tA\tT\tC", "FAM1\tS3\t0\t0\t2\t1\tA\tG\tC\tC", "FAM1\tS4\tS1\tS3\t0\t2\tG\tG\tT\tT"}, File.ReadAllLines(ped));
		}
		
		[Fact]
		public void ReportStopsWithoutProbeOrChromosomeAndPosition()
		{
			HaploviewInputReport report = NewReport(typeof(HaploviewInputReport).Assembly.Location);
			Options(report).Chromosome = "7";
			Exception ex = Assert.Throws<Exception>(() => Run(report));
			Assert.Equal("Probe name OR chromosome and chromosomal position must be provided", ex.Message);
		}
		#endregion Tests
		
		#region Helpers
		
		private static HaploviewInputReportProperties Options(HaploviewInputReport report)
		{
			return (HaploviewInputReportProperties)report.ReportProperties;
		}
		
		//a new folder whose path holds a space
		private static string NewFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Haploview test " + Guid.NewGuid())).FullName;
		}
		
		//a report with the default options and the shipped config file, its ExePath set
		private static HaploviewInputReport NewReport(string exePath)
		{
			HaploviewInputReport report = new HaploviewInputReport();
			HaploviewInputReportProperties options = Options(report);
			string config = Regex.Replace(File.ReadAllText(options.configPath), "\"ExePath\" value=\"[^\"]*\"", "\"ExePath\" value=\"" + exePath + "\"");
			options.configPath = Path.Combine(NewFolder(), "HaploviewInputReport.dll.config");
			File.WriteAllText(options.configPath, config);
			options.ProbeName = String.Empty;
			options.Chromosome = String.Empty;
			options.ChrPosition = String.Empty;
			options.RegionWidthInKb = 100;
			options.PedigreeFile = String.Empty;
			options.UseTabDelimited = false;
			options.NotifyAboutMissingSamples = false;
			return report;
		}
		
		//runs the report as the host does, on a new copy of the example project; returns the project folder
		private static string Run(HaploviewInputReport report)
		{
			string projectDir = Directory.CreateDirectory(Path.Combine(NewFolder(), "ExampleProject")).FullName;
			foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExampleProject")))
			{
				File.Copy(file, Path.Combine(projectDir, Path.GetFileName(file)));
			}
			report.GenerateReport(new Project(projectDir, Path.Combine(projectDir, report.Name + ".txt")));
			return projectDir;
		}
		#endregion Helpers
	}
	#endregion TestsClass
}
