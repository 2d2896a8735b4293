/*
 * Exports a chromosomal window of genotype data as a pedigree-style .ped file and a two-column
 * marker .info file, launches an external executable on them, then overwrites the report output
 * with a short note. GenerateReport drives the sequence: PerformChecks validates the executable
 * path, ParsePedigreeFile fills per-sample family dictionaries keyed by sample ID, and
 * DetermineDisplayRegion sets the chromosome and window bounds. GeneratePedFile and
 * GenerateInfoFile both keep only included rows on that chromosome inside that window, in table
 * row order, so their marker lists correspond. The region fields and delimiter must be set before
 * either writer runs. Small helper types hold one sample's row, one allele pair, and a probe's
 * chromosome, position and cM value with chromosome-aware ordering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using Illumina.GenomeStudio;
using Illumina.GenomeStudio.Reports;

namespace HaploviewInputReport
{
 	#region ReportClass
	/// <summary>
	/// Report plugin the host calls through GenerateReport; all state lives in instance fields that
	/// the steps of one run fill in order.
	/// </summary>
	public class HaploviewInputReport : ReportPlugin
	{
		#region MemberVariables
		
		private const string DASHSYMBOL = "-";
		private const string NOCALLSYMBOLNAME = "NoCallSymbol";
        
		private HaploviewInputReportProperties properties = null;
		
		private IReportInformation reportData;
		private static string noCallSymbol = String.Empty;
       
		/// <summary>
		/// Pedigree columns keyed by sample ID, filled by ParsePedigreeFile; GeneratePedFile writes
		/// "0" for a missing father, mother or affection entry.
		/// </summary>
		private Dictionary<string,string> fatherTable = null;
		private Dictionary<string,string> motherTable = null;
		/// <summary>
		/// Maps a sample ID to its pedigree-file line index, or to a running counter for samples
		/// added when no pedigree file exists; its keys decide which samples get a .ped line.
		/// </summary>
		private Dictionary<string,string> probandTable = null;
		private Dictionary<string,string> pedigreeTable = null;
		private Dictionary<string,string> affectedTable = null;
		 private Dictionary<string,string> traitValuesMap = new Dictionary<string, string>();
		
		/// <summary>
		/// Per-chromosome probe lists read by CalculateGeneticDistance; InterpolateDistance walks
		/// each list as if it were ordered by position.
		/// </summary>
		private Dictionary<string, List<ProbeInfo>> geneticDistanceMap = new Dictionary<string, List<ProbeInfo>>();
		
		/// <summary>
		/// Holds the .ped path set by GeneratePedFile and quoted on the cover page; the .info and
		/// .dat writers use same-named locals, so this field keeps the .ped path.
		/// </summary>
		private String finalReportPath = null;
        
		private string projectDir = null;
		private string pedigreeFile = null;
		private string chromosome = null;
		
		/// <summary>
		/// Inclusive base-pair bounds of the exported window, both derived from one centre position
		/// by DetermineDisplayRegion.
		/// </summary>
		private int displayRegionStart;
		private int displayRegionEnd;
		
		/// <summary>
		/// Stays true here, so no SNP-name header line is written and snpNames stays empty.
		/// </summary>
		private bool removeHeaderFromPedFile = true;
		/// <summary>
		/// Field separator for .ped lines only; the .info and .dat files always use tabs.
		/// </summary>
		private string delimiter;
		
		private List<string> snpNames;
		
		private string[] traitProbeNames;
		#endregion MemberVariables
		
		#region Constructors
		
		/// <summary>
		/// The dictionaries are created once per instance, and ParsePedigreeFile adds to them
		/// without clearing.
		/// </summary>
		public HaploviewInputReport()
        {
			motherTable = new Dictionary<string,string>();
			fatherTable = new Dictionary<string,string>();
			probandTable = new Dictionary<string,string>();
			pedigreeTable = new Dictionary<string,string>();
			affectedTable = new Dictionary<string,string>();
			
			properties = new HaploviewInputReportProperties();
            
        }
        #endregion Constructors
        
		#region Report Name/Author/Company/Version propertie Overrides
		
		/// <summary>
		/// The setter ignores assigned values, so the host changes settings through the returned
		/// object itself.
		/// </summary>
		public override object ReportProperties
		{	
			get
			{
				return properties;
			}
			set
			{
			}
		}
	
        public override string Name
        {
			
			get 
			{
				return "Haploview Input Report";
			}
			
        }
        
        public override string Author
        {
			get 
			{
				return "Example Genomics";
			}
        }
        
        public override string Company
        {
			get 
			{
				return "Example Genomics";
			}
        }

        public override string Version
		{
			get
	        {
                 return "2.0.0";
	        }
		}
        
        public override string CreateDate
        {
			get 
			{
				return "15 August 2008";
			}
			
        }
        
        /// <summary>
        /// Non-interactive, so the host runs GenerateReport without a user-driven session.
        /// </summary>
        public override bool Interactive
        {
			get 
			{
				return false;
			}
        }
        #endregion
        
		#region GenerateReport methods
        
        public override void GenerateReport(IReportInformation reportData)
        {
        	//perform some basic checks...
        	PerformChecks();
        	//check user settings for file type and validate
        	if (properties.UseTabDelimited)
		    {
        		// Must be set before GeneratePedFile builds lines, or the fields would be joined
        		// with a null separator.
        		delimiter = "\t";
		    }
			else
			{
				delimiter = " ";
			}
            
        	//save previous running parameter history...
        	properties.SaveHistoryInRegistry();
            
            //cache ref to report data interface
            this.reportData = reportData;
            
			//get directory for project
            projectDir = (new FileInfo(reportData.Filename)).DirectoryName;
        	
            //get the folder this stem file (project) resides in
            //create a haploview folder in that dir
				
			string stagingroot = Path.Combine(projectDir, "Haploview");
			// The folder must exist before any StreamWriter opens a file inside it;
			// CreateDirectory does nothing when it already exists.
			System.IO.Directory.CreateDirectory(stagingroot);
            
            //Get pedigree defaults
			HaploviewInputReportProperties.defaultPedigreePath = projectDir;
			pedigreeFile = properties.PedigreeFile;
            
            //parse pedigree data if the pedigree file was defined
			ParsePedigreeFile();
			

			// The region has to be known before both writers, since each filters rows against
			// chromosome and the window bounds.
			DetermineDisplayRegion();
			GeneratePedFile();
            
			GenerateInfoFile();
			
			/* 
			 this simple plugin only needs to create two data files - 
			 .ped and .info, then we can shell out to Haploview
			*/
			
			RunApp();
			
			// Runs right after the external process starts, without waiting for it, and replaces
			// the report file's content.
			GenerateCoverPage();
		}
		
		private void DetermineDisplayRegion()
        {
			// A probe name takes precedence over an explicit chromosome and position; the window
			// is centred on that probe.
			if (!String.IsNullOrEmpty(properties.ProbeName))
			{
				string currentTable = "Full Data Table";
				int numRows = reportData.GetTableInformation().NumberOfRows(currentTable);
				IGenomeStudioTable tableInfo = reportData.GetTableInformation();
				
				int chrIndex  	  = tableInfo.IndependentColumnIndex(currentTable,"Chr");
				int snpNameIndex  = tableInfo.IndependentColumnIndex(currentTable,"Name");
				int posIndex      = tableInfo.IndependentColumnIndex(currentTable,"Position");
				
				//for every row
				for (int row = 0; row < numRows; row++)
				{
					//get SNP name
					string currentSNP = tableInfo.IndependentColumnValue(currentTable, row, snpNameIndex).ToString();
					// The loop continues after a match, so if the name appears on several rows the
					// last one sets the region.
					if (currentSNP == properties.ProbeName)
					{
						chromosome = tableInfo.IndependentColumnValue(currentTable, row, chrIndex).ToString();
						
						int position = int.Parse(tableInfo.IndependentColumnValue(currentTable, row, posIndex).ToString());
						
						// Integer arithmetic: a 100 kb width at position 1,000,000 gives 950,000
						// to 1,050,000; an odd width in kb still halves exactly, e.g. 1 kb gives
						// plus or minus 500.
						displayRegionStart = position - properties.RegionWidthInKb * 1000 / 2;
						displayRegionEnd   = position + properties.RegionWidthInKb * 1000 / 2;
					}
				}
			}
			else if(!String.IsNullOrEmpty(properties.ChrPosition) && !String.IsNullOrEmpty(properties.Chromosome))
			{
				chromosome = properties.Chromosome;
				// int.Parse throws on a non-numeric position, which aborts the report before any
				// data file is written.
				displayRegionStart = int.Parse(properties.ChrPosition) - properties.RegionWidthInKb * 1000 / 2;
				displayRegionEnd = int.Parse(properties.ChrPosition) + properties.RegionWidthInKb * 1000 / 2;
				
			}
			else
			{
				string msg = "Probe name OR chromosome and chromosomal position must be provided";
				// With neither input the report stops here, after the output folder exists but
				// before any file is written.
				throw new Exception(msg);
			}
		}
		
		private void ParsePedigreeFile()
		{
			// With no file at this path the dictionaries stay empty and GeneratePedFile gives each
			// sample its own family number.
			if (File.Exists(pedigreeFile))
			{
				//read all lines at once - easy for files < 100 MB
				string[] lines = File.ReadAllLines(pedigreeFile);
				
				// Starts at 1 to skip the header line.
				for (int i = 1; i < lines.Length; i++)
				{
					string currentLine = lines[i].Trim();
					//PedigreeName SampleID FatherID MotherID Gender Affection
					string[] vals = currentLine.Split(new char[]{'\t'});
					// Lines with fewer than six columns, including blank lines, are skipped
					// silently.
					if (vals.Length < 6)
					{
						continue;
					}
					
					//handle whitespace in sample names...
					string sampID = vals[1];
					
					if (sampID.Contains(" "))
					{
						MessageBox.Show("Whitespace in sample names not allowed: " + sampID);
						// Stops parsing: samples from earlier lines stay in the tables, later
						// lines are never read.
						return;					
					}
						
					//cache the proband id
					if (probandTable.ContainsKey(sampID))
					{
						// The first occurrence of an ID wins; later duplicates add nothing.
						MessageBox.Show("Skipping Duplicate Sample ID: " + sampID);
					}
					else
					{			
						probandTable.Add(sampID, i.ToString());
						
						//add family metadata to table
						pedigreeTable.Add(sampID, vals[0]);
						fatherTable.Add(sampID, vals[2]);
						motherTable.Add(sampID, vals[3]);
						affectedTable.Add(sampID, vals[5]);
					}
				}
			}
		}
		
		/// <summary>
		/// Denominator for progress when no pedigree file exists; it is at least one whenever that
		/// progress update runs, because the update happens only for an included sample.
		/// </summary>
		private int CalcIncludedSamples()
		{
			int n = 0;
			for(int i = 0; i < reportData.NumberOfSamples; i++)
			{
				if(reportData.SampleIncluded(i))
				{
					n++;
				}
			}
			return n;
		}
		
		
		
		/// <summary>
		/// Writes one line per included sample that is listed in the pedigree file, or per included
		/// sample when there is no pedigree file, with that sample's alleles for every included SNP
		/// inside the window.
		/// </summary>
		public void GeneratePedFile()
		{
			//Generate standard .ped file			        
			//FAMILYID INDID PARENT1 PARENT2 GENDER AFFECTION ALLELE1 ALLELE2...
            
			finalReportPath = GetReportFilePath("ped");
			
			IGenomeStudioTable tableInfo = reportData.GetTableInformation();
			ISampleTable sampleInfo = reportData.GetSampleTableInformation();
			
			string fullDataTable = "Full Data Table";
			string snpTable = "SNP Table";
			
			// The first super column is taken as the per-sample block; abColIndex then offsets the
			// sample index, so sample i is read from super column i + abColIndex.
			string[] columnNames = tableInfo.SuperColumnNames(fullDataTable);
			
			//we will index on the AB column value
			string abCol = columnNames[0];
			
			//get the SubColumn (superColumn) index of AB column
			int abColIndex = tableInfo.SuperColumnIndex(fullDataTable, abCol);
			int includedSampleCount = CalcIncludedSamples();
			
			int numRows = reportData.GetTableInformation().NumberOfRows(fullDataTable);
			
			// GType is a sub-column inside each sample's super column.
			int GTypeColIndex = tableInfo.SubColIndex(fullDataTable, "GType");
			int nameColIndex  = tableInfo.IndependentColumnIndex(fullDataTable, "Name");
			int snpColIndex   = tableInfo.IndependentColumnIndex(snpTable, "SNP");
			int strandColIndex = tableInfo.IndependentColumnIndex(snpTable, "ILMN Strand");
			snpNames = new List<string>();
			
			bool nameLineCreated = false;
			bool needToAppend     = false;
			
			int chrColIndex = tableInfo.IndependentColumnIndex(fullDataTable, "Chr");
			int dynamicProbandCount = 0;
			int analyzedSampleCount = 0;
			
			for (int i = 0; i < reportData.NumberOfSamples; i++)
			{
				if (reportData.SampleIncluded(i))
				{
                    List<GenotypeCall> calls = new List<GenotypeCall>();
                    
                    //get the Sample ID for this sample name
                    ReportEntry rEntry = new ReportEntry();
                    
    				string sampleID = sampleInfo.GetSampleData(i, "Sample ID").ToString();
					rEntry.sampleID = sampleID;
					
					// Three cases: sample in the pedigree, sample absent with a pedigree file
					// present (skipped, with an optional dialog), or no pedigree file (registered
					// under a running counter).
					if (!probandTable.ContainsKey(sampleID))
					{
						if (File.Exists(pedigreeFile))
						{
							//if they supplied a pedigree file, notify them if there are not samples for some proband entries
							if (properties.NotifyAboutMissingSamples)
							{
								MessageBox.Show("Sample ID: " + sampleID + " was not found in Pedigree file.");
								reportData.UpdateProgressMessage("Sample: " + sampleID + " not found in Pedigree file - skipping...");
								// A skipped sample writes no line and does not advance
								// analyzedSampleCount.
								continue;
							}
							//else suppress the notification and just trust that they want to export samples only
							//found in the first column of the pedigree file
							else
							{
								reportData.UpdateProgressMessage("Sample: " + sampleID + " not found in Pedigree file - skipping...");
								continue;
							}
						}
						else
						{
							dynamicProbandCount++;
							// The counter value also becomes the family ID below, so with no
							// pedigree file the third included sample gets family "3" and parents
							// "0".
							probandTable.Add(rEntry.sampleID, dynamicProbandCount.ToString());
						}
					}
					
					
					
					if (!File.Exists(pedigreeFile))
    				{
    					reportData.UpdateProgressMessage("Analyzing sample: " + (analyzedSampleCount + 1) + " of " + includedSampleCount);
    					reportData.UpdateProgressPercent(analyzedSampleCount * 100/includedSampleCount); 
    				}
    				else
    				{
    					reportData.UpdateProgressMessage("Analyzing sample: " + (analyzedSampleCount + 1) + " of " + pedigreeTable.Count);
    					// With a pedigree file the denominator is the number of pedigree entries,
    					// not included samples.
    					reportData.UpdateProgressPercent(analyzedSampleCount * 100/pedigreeTable.Count); 
    					
    				}
					
					//set family id
					if (pedigreeTable.ContainsKey(rEntry.sampleID))
					{
						rEntry.pedigreeID = pedigreeTable[sampleID];
					}
					else
					{
						rEntry.pedigreeID = dynamicProbandCount.ToString();
					}
					
					//Needs to be a zero if there are no parents
					if (fatherTable.ContainsKey(rEntry.sampleID))
					{
						rEntry.fatherID = fatherTable[rEntry.sampleID];
					}
					else
					{
						rEntry.fatherID = "0";
					}
					
					//Needs to be a zero if there are no parents
					if (motherTable.ContainsKey(rEntry.sampleID))
					{
						rEntry.motherID = motherTable[rEntry.sampleID];
					}
					else
					{
						rEntry.motherID = "0";
					}
					
					string gender = sampleInfo.GetSampleData(i, "Gender").ToString();
					// Gender is coded 1 for "Male", 2 for "Female", 0 for anything else.
					if (gender == "Male")
					{
    					rEntry.gender = "1";
					}
					else if (gender == "Female")
					{
    					rEntry.gender = "2";
					}
					else 
					{
    					rEntry.gender = "0";
					}
					
					if (affectedTable.ContainsKey(rEntry.sampleID))
					{
						rEntry.affection = affectedTable[sampleID];
					}
					else
					{
						rEntry.affection = "0";
					}
					
					analyzedSampleCount++;
					
					// Every row is rescanned for each sample, so all samples collect calls for the
					// same rows in the same order.
					for (int row = 0; row < numRows; row++)
					{
						if (chromosome == tableInfo.IndependentColumnValue(fullDataTable, row, chrColIndex).ToString())
						{
							int posIndex = tableInfo.IndependentColumnIndex(fullDataTable, "Position");
							int currentPos = int.Parse(tableInfo.IndependentColumnValue(fullDataTable, row, posIndex).ToString());
							
							// Both bounds are inclusive, matching the .info filter.
							if (currentPos >= displayRegionStart && currentPos <= displayRegionEnd)
							{
								if (reportData.SNPIncluded(row))
								{
									if (!nameLineCreated && !removeHeaderFromPedFile)
									{
										snpNames.Add(tableInfo.IndependentColumnValue(fullDataTable, row, nameColIndex).ToString());
									}
									
                					GenotypeCall call = new GenotypeCall();
									// Reads the genotype string for sample i from its own super
									// column.
									string gtype = tableInfo.SubColumnValue(fullDataTable, row, i + abColIndex, GTypeColIndex).ToString();
									
									string snp = tableInfo.IndependentColumnValue(snpTable, row, snpColIndex).ToString();
									string ilmnStrand = tableInfo.IndependentColumnValue(snpTable, row, strandColIndex).ToString();
									
					                
									GetGenotype(gtype, snp, ilmnStrand, out call.allele1, out call.allele2);
									
									//fix NoCalls
									if (gtype == "NC")
									{
										call.allele1 = "0";
										call.allele2 = "0";
									}
									
									calls.Add(call);
								}
							}
						}
					}
					
					rEntry.genotypeCalls = calls;

					// Runs at most once and only when the header is enabled, writing SNP names
					// before the first data line.
					if (!nameLineCreated && !removeHeaderFromPedFile)
					{
						using (TextWriter tw = new StreamWriter(finalReportPath, false))
						{
						    string nameLine = GenerateNameLine();
							tw.WriteLine(nameLine);
						}
						
						nameLineCreated = true;
						needToAppend = true;
					}
					
					// The first data line opens with append false, truncating an earlier file;
					// needToAppend then makes every later sample append.
					using (TextWriter tw = new StreamWriter(finalReportPath, needToAppend))
					{
						string dataLine = GenerateDataLine(rEntry);
						tw.WriteLine(dataLine);
						needToAppend = true;
					}
				}
			}
		}
		
		/// <summary>
		/// Joins the collected SNP names with the delimiter, with none trailing.
		/// </summary>
		private string GenerateNameLine()
		{
			reportData.GetFullDataTableInformation();
			
			StringBuilder sb = new StringBuilder();
            
			//Get all genotypes
			for (int i = 0; i < snpNames.Count; i++)
			{
				sb.Append(snpNames[i]);
				if (i < snpNames.Count - 1)
				{
					sb.Append(delimiter);
				}
			}
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Six pedigree columns then two alleles per call, e.g. "1 S1 0 0 1 0 A G C C"; with no
		/// calls the line ends in a delimiter after the affection value.
		/// </summary>
		private string GenerateDataLine(ReportEntry entry)
		{
			StringBuilder sb = new StringBuilder();
    		sb.Append(entry.pedigreeID);
    		sb.Append(delimiter);
    		sb.Append(entry.sampleID);
    		sb.Append(delimiter);
    		sb.Append(entry.fatherID);
    		sb.Append(delimiter);
    		sb.Append(entry.motherID);
    		sb.Append(delimiter);
    		sb.Append(entry.gender);
    		sb.Append(delimiter);
    		sb.Append(entry.affection);
    		sb.Append(delimiter);
            
			//Get all genotypes
			int numCalls = entry.genotypeCalls.Count;
			for (int i = 0; i < numCalls; i++)
			{
				sb.Append(entry.genotypeCalls[i].allele1);
				sb.Append(delimiter);
                sb.Append(entry.genotypeCalls[i].allele2);
				if (i < numCalls - 1)
				{
					sb.Append(delimiter);
				}
			}
			
			return sb.ToString();
		}
        
		/// <summary>
		/// Builds only the family and sample ID columns, each followed by the delimiter.
		/// </summary>
		private string GeneratePhenoDataLine(ReportEntry entry)
		{
			StringBuilder sb = new StringBuilder();
    		sb.Append(entry.pedigreeID);
    		sb.Append(delimiter);
    		sb.Append(entry.sampleID);
    		sb.Append(delimiter);
            
			return sb.ToString();
		}
		
				
		/// <summary>
		/// Define top/bottom allele (high level) based on what aleles are observed
		/// </summary>
		private void GetGenotype(string gtype, string snp, string ilmnStrand, out string topA, out string topB)
		{
		    // These empty values remain when the SNP string does not split into exactly two
		    // alleles.
		    topA = string.Empty;
		    topB = string.Empty;
		    
		    // 1. Parse the genotype call: AA,BB,AB
		    string traitA = gtype[0].ToString();
		    
		    string traitB = gtype[1].ToString();
		    
		    // 2. Use the SNP as a look up dictionary
		    
		    // We know that there are always two entries in the SNP ("[A/G]);
		    // First make sure that there are no brackets
		    snp = snp.Trim(new[] {'[', ']'});
		    
		    // Then we need to split the SNP
		    string[] splitChars = snp.Split(new[] { '/' });
		    
		    // Store the results in two string variables.
		    if ((splitChars != null) && (splitChars.Length == 2))
		    {
			/*
			Here's how this logic works:
			
			First Char: AA
			AA is the  homozygous TraitA allele => TopAllele is used
			BB is the homozygous TraitB allele => BottomAllele is used
			AB is the heterozygous call => TopAllele is used
			
			Second Char: BB
			AA is the  homozygous TraitA allele => BottomAllele is used
			BB is the homozygous TraitB allele => TopAllele is used
			AB is the heterozygous call => BottomAllele is used
			*/
			string topAllele = splitChars[0];
			string bottomAllele = splitChars[1];
		        
			
			// An "A" picks the first listed allele, anything else the second: "AB" with "[A/G]"
			// gives A and G.
			string allele1 = traitA == "A" ? topAllele : bottomAllele;
			string allele2 = traitB == "A" ? topAllele : bottomAllele;
			
			//finally, flip it if necessary for high level strand orientation often required for Haploview analyses
			topA = allele1;
			topB = allele2;
			
			// Strands starting with B (any case) are complemented: the A/G example above becomes T
			// and C.
			if (ilmnStrand.ToUpper().StartsWith("B"))
			{
			    topA = complement(allele1);
			    topB = complement(allele2);
			}
		    }
		}
		
		/// <summary>
		/// Swaps A/T and C/G, keeps D and I, and returns any other value unchanged.
		/// </summary>
		private static string complement(string callin)
		{
		    switch(callin)
		    {
				case "A": return "T";
				case "T": return "A";
				case "C": return "G";
				case "G": return "C";
				case "D": return "D";
				case "I": return "I";
		    }
		    return callin;
		}
		
		/// <summary>
		/// Names the file after the project folder inside its output subfolder, e.g. project folder
		/// Proj1 gives .../Proj1/Haploview/Proj1.ped.
		/// </summary>
		private string GetReportFilePath(string extention)
		{
			string fileName = string.Empty;
			// Shadows the field, so building the .info path does not change the path quoted on the
			// cover page.
			string finalReportPath = string.Empty;
			FileInfo projInfo = new FileInfo(projectDir);
			string expName = projInfo.Name;
			
			try
			{
				fileName = expName + "." + extention;
				finalReportPath = Path.Combine(projectDir, "Haploview");
				finalReportPath = Path.Combine(finalReportPath, fileName);
			}
			catch(Exception ex)
			{
				// On failure the dialog is shown and whatever path was built so far is returned.
				MessageBox.Show("Error: " + ex.Message + "\n" + ex.StackTrace);
			}
			
			return finalReportPath;
		}
		
		/// <summary>
		/// Writes one "name&lt;tab&gt;position" line per included SNP on the chosen chromosome
		/// inside the window.
		/// </summary>
		public void  GenerateInfoFile()
		{
			reportData.UpdateProgressMessage("Creating info file...");
			string finalReportPath = GetReportFilePath("info");
        	
			string fullDataTable = "Full Data Table";
			int numRows = reportData.GetTableInformation().NumberOfRows(fullDataTable);
			
			IGenomeStudioTable tableInfo = reportData.GetTableInformation();
			int chrIndex  	 = tableInfo.IndependentColumnIndex(fullDataTable,"Chr");
			int snpNameIndex = tableInfo.IndependentColumnIndex(fullDataTable,"Name");
			int posIndex     = tableInfo.IndependentColumnIndex(fullDataTable,"Position");
			
			using (TextWriter tw = new StreamWriter(finalReportPath, false))
			{
				//for every row
				for (int row = 0; row < numRows; row++)
				{
					// Progress updates every 200 rows to limit host calls; with zero rows the loop
					// never runs, so the division is not reached.
					if (row % 200 == 0)
					{
						reportData.UpdateProgressMessage("Computing probe map position: " + (row + 1) + " of " + numRows);
						reportData.UpdateProgressPercent(row * 100/numRows); 
					}
					
					// Excluded SNPs are skipped before any chromosome or position is read.
					if (!reportData.SNPIncluded(row))
					{
						continue;
					}
					
					//get a new entry for this line
					StringBuilder infoLineEntry = new StringBuilder();
					
					string currChr = tableInfo.IndependentColumnValue(fullDataTable, row, chrIndex).ToString();
					if (chromosome == currChr)
					{
						// Debug.Assert only fires in debug builds.
						System.Diagnostics.Debug.Assert(posIndex != -1);
						
						int currentPos = int.Parse(tableInfo.IndependentColumnValue(fullDataTable, row, posIndex).ToString());
						if (currentPos >= this.displayRegionStart && currentPos <= this.displayRegionEnd)
						{
							infoLineEntry.Append(tableInfo.IndependentColumnValue(fullDataTable, row, snpNameIndex).ToString());
							infoLineEntry.Append("\t");
							infoLineEntry.Append(tableInfo.IndependentColumnValue(fullDataTable, row, posIndex).ToString());

							tw.WriteLine(infoLineEntry.ToString());
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Both failures throw before any file is written; File.Exists is false for a null path, so
		/// a null setting gets the second message.
		/// </summary>
		private void PerformChecks()
		{
			if (properties.ExePath == "")
			{
				string msg = "";
				msg += "Error: The ExePath setting is currently blank.\n\n";
				msg += "Please verify that you have obtained the 3rd party executable program before using this plug-in.\n\n";
				msg += "Use the full path to the 3rd party executable as ExePath in the config file at: " + properties.configPath;
				
				throw new Exception(msg);
			}
			
			if (!File.Exists(properties.ExePath))
			{
				string msg = "";
				msg = "Error: The executable program is not present at: " + properties.ExePath + "\n\n";
				msg += "Please check the setting: ExePath\n\n";
				msg += "in the config file at: " + properties.configPath;
				
				throw new Exception(msg);
			}
			
		}
		
		private void RunApp()
        {
            //set the file paths ...
            ProcessStartInfo startInfo = new ProcessStartInfo();

            try
            {
                //first the command line param values...
                String allRawArgs = "";

                // Each comma-separated token is substituted, wrapped in double quotes and joined
                // by spaces: "[pedfile],[infofile]" becomes the two quoted file paths; tokens are
                // not trimmed, so spaces after commas stay inside the quotes.
                string[] arrayArgs = properties.CommandLineParams.Split(new char[] { ',' });

                for (int i = 0; i < arrayArgs.Length; i++)
                {
                    allRawArgs += "\"" + SubstituteArgValues(arrayArgs[i]) + "\"";
                    
                    if (i < arrayArgs.Length - 1)
                    {
                        allRawArgs += " ";
                    }
                }
                Console.WriteLine("Args = " + allRawArgs);


                startInfo.FileName = properties.ExePath;
                startInfo.Arguments = allRawArgs;
                // The executable's own folder is the working directory, so relative paths it uses
                // resolve there.
                startInfo.WorkingDirectory = (new FileInfo(properties.ExePath)).DirectoryName;
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                startInfo.CreateNoWindow = false;
                // Shell execute with no redirection, so the program runs in its own window.
                startInfo.UseShellExecute = true;
                startInfo.RedirectStandardOutput = false;
                startInfo.RedirectStandardError = false;
            }catch(Exception ex){
                
                MessageBox.Show("Error: " + ex.StackTrace);
            }
			
            try
            {
				// Process.Start returns once the process has started; the report continues without
				// waiting for it to exit.
				Process.Start(startInfo);
			}
			catch (Exception ex)
			{
				// The original exception is kept as the inner exception for diagnosis.
				throw new Exception("Error while starting external process: " + ex.Message, ex);
			}
		}
		
		/// <summary>
		/// Only exact, case-sensitive matches of the two placeholders are replaced; every other
		/// token passes through unchanged.
		/// </summary>
		private string SubstituteArgValues(String currentArgIn)
        {
            string currentArg = "";
			
			//argument substitution...
			if (currentArgIn == "[pedfile]")
			{
				currentArg = GetReportFilePath("ped");
			}
			else if (currentArgIn == "[infofile]")
			{
				currentArg = GetReportFilePath("info");
			}
			else{
                currentArg = currentArgIn;
            }
			
            return currentArg;
		}
        
		/// <summary>
		/// Writes an "M" line for every included SNP on all chromosomes, with no window filter,
		/// then a "T" line per trait name when traitProbeNames is set.
		/// </summary>
		public void GenerateDatFile()
		{
			string finalReportPath = GetReportFilePath("dat");
        	
			string fullDataTable = "Full Data Table";
			int numRows = reportData.GetTableInformation().NumberOfRows(fullDataTable);
			
			IGenomeStudioTable tableInfo = reportData.GetTableInformation();
			int nameIndex  	 = tableInfo.IndependentColumnIndex(fullDataTable,"Name");
			
			using (TextWriter tw = new StreamWriter(finalReportPath, false))
			{
				//for every row
				for (int row = 0; row < numRows; row++)
				{
					if (!reportData.SNPIncluded(row))
					{
						continue;
					}
					
					//get a new entry for this line
					StringBuilder datLineEntry = new StringBuilder();

					datLineEntry.Append("M");
					datLineEntry.Append("\t");
					datLineEntry.Append(tableInfo.IndependentColumnValue(fullDataTable, row, nameIndex).ToString());
					
					tw.WriteLine(datLineEntry.ToString());
				}
				
				if (traitProbeNames != null)
				{
					int numTraits = traitProbeNames.Length;
					for (int trait = 0; trait < numTraits; trait++)
					{
						//get a new entry for this line
						StringBuilder datLineEntry = new StringBuilder();
						
						datLineEntry.Append("T");
						datLineEntry.Append("\t");
						datLineEntry.Append(traitProbeNames[trait]);
							
						tw.WriteLine(datLineEntry.ToString());
					}
				}
			}
		}
		
		/// <summary>
		/// Overwrites the host's report file with a note holding the .ped path.
		/// </summary>
		public void GenerateCoverPage()
		{
			using (TextWriter tw = new StreamWriter(reportData.Filename, false))
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("The Haploview Input Report files have been created in the BeadStudio project directory.\n\n");
				sb.Append("File: " + finalReportPath);
				
				tw.WriteLine(sb.ToString());
			}
		}

		/// <summary>
		/// Chromosome names containing "M" share the "M" key; an unknown chromosome gives 0, a
		/// single probe gives its own cM, and longer lists are interpolated.
		/// </summary>
		private float CalculateGeneticDistance(string chr, float rawPosition)
		{
			float geneticDistance = 0;
			
			if (chr.Contains("M"))
			{
				chr = "M";
			}
			
			if (geneticDistanceMap.ContainsKey(chr))
			{
				List<ProbeInfo> probeInfo = geneticDistanceMap[chr];
				
				if (probeInfo.Count > 1)
				{
					geneticDistance = InterpolateDistance(probeInfo, rawPosition);
				}
				else
				{
					geneticDistance = probeInfo[0].cM;
				}
			}
			else
			{
				geneticDistance = 0;
			}
			
			return geneticDistance;
		}
		
		/// <summary>
		/// Linear interpolation between two probes; outside the list it extrapolates from a pair
		/// whose cM values differ by more than 0.5.
		/// </summary>
		private float InterpolateDistance(List<ProbeInfo> probeInfo, float rawPosition)
		{
			float geneticDistance = 0;
			
			int lastIndex = probeInfo.Count - 1;
			ProbeInfo probe1 = new ProbeInfo();
			ProbeInfo probe2 = new ProbeInfo();
			
			if (rawPosition < probeInfo[0].position)
			{
				int i = 1;
				probe1 = probeInfo[0];
				probe2 = probeInfo[i];
				// Before the first probe, the right anchor moves forward until its cM exceeds the
				// first probe's by more than 0.5, avoiding a near-flat slope.
				while ((probe2.cM <= (probe1.cM + 0.5)))
				{
					i++;
					probe2 = probeInfo[i];
				}
			}
			else if (rawPosition > probeInfo[lastIndex].position)
			{
				probe1 = probeInfo[lastIndex - 1];
				probe2 = probeInfo[lastIndex];
				int i = lastIndex - 1;
				// After the last probe, the left anchor moves backward under the same 0.5 cM rule.
				while ((probe1.cM + 0.5) >= probe2.cM)
				{
					i--;
					probe1 = probeInfo[i];
				}
			}
			else
			{
				bool found = false;
				// Inside the list, the first adjacent pair bracketing the position is used.
				for (int i = 0; i < lastIndex - 1 && !found; i++)
				{
					if (rawPosition >= probeInfo[i].position && rawPosition <= (probeInfo[i+1].position))
					{
						found  = true;
						probe1 = probeInfo[i];
						probe2 = probeInfo[i + 1];
					}
				}
			}
			
			//interpolate distances...
			geneticDistance = ((probe2.cM - probe1.cM) / (probe2.position - probe1.position)) * (rawPosition - probe1.position) + probe1.cM;
			
			// Extrapolation below the first probe can go negative; the result is clamped to 0.
			if (geneticDistance < 0)
			{
				Debug.Assert(false);
				geneticDistance = 0;
			}
			
			return geneticDistance;
		}
		
		#endregion GenerateReport Methods
	}
	#endregion ReportClass






	/// <summary>
	/// Supplies the chromosome list as drop-down values for a string property in a property grid;
	/// the exclusive flag is left at its default, so typed values stay allowed.
	/// </summary>
	public class ActiveChromosomeConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return new StandardValuesCollection(HaploviewInputReportProperties.chromosomeArray);
		}
	}
	
	
	#region ReportEntryHelperClass
	/// <summary>
	/// One sample's two alleles at one SNP; "0" and "0" mark a no-call.
	/// </summary>
	public class GenotypeCall
	{
		public string allele1;
		public string allele2;
	}
	
	
	/// <summary>
	/// One .ped row: six pedigree fields as text plus the calls in window row order.
	/// </summary>
	public class ReportEntry
	{
		public string pedigreeID;
		public string sampleID;
		public string fatherID;
		public string motherID;
		
		public string gender;
		public string affection;
		
		public List<GenotypeCall> genotypeCalls;
	}
	#endregion
	
	#region ProbeInfoCalss
	/// <summary>
	/// Orders probes by numeric chromosome, then by position, so a sorted list suits
	/// List.BinarySearch.
	/// </summary>
	public class ProbeInfo : IComparable
    {
		
		/// <summary>
		/// Must implement IComparable interface for binary searching
		/// </summary>
		public int CompareTo(object objItem)
		{
			// The cast throws InvalidCastException for any other object type.
			ProbeInfo p = (ProbeInfo)objItem;
			
			int chrEnumOther = getNumericChromosome(p.chr);
			int chrEnumThis = getNumericChromosome(this.chr);
			
			if (chrEnumThis.Equals(chrEnumOther))
			{
				return this.position.CompareTo(p.position);
			}
			else
			{
				return chrEnumThis.CompareTo(chrEnumOther);
			}
		}
		
		/// <summary>
		/// Maps names to sort keys: "chr7" gives 7, X 23, Y 24, XY 25, anything containing M 26;
		/// unparseable names also give 26.
		/// </summary>
		private int getNumericChromosome(string chrString)
		{
			string numericPortion = string.Empty;
			
			// Assumes "chr" is a prefix; the first three characters are dropped wherever "chr"
			// occurs.
			if(chrString.Contains("chr"))
			{
				numericPortion = chrString.Substring(3, (chrString.Length - 3));
			}
			else
			{
				numericPortion = chrString;
			}
			
			if (numericPortion == "X")
			{
				return 23;
			}
			if (numericPortion == "Y")
			{
				return 24;
			}
			// Exact matches are tested before the M check, so "XY" keeps its own key.
			if (numericPortion == "XY")
			{
				return 25;
			}
			if (numericPortion.Contains("M"))
			{
				return 26;
			}
			
			int numChr = 0;
			if(int.TryParse(numericPortion, out numChr))
			{
				return numChr;
			}
			else
			{
				System.Diagnostics.Debug.Assert(false);
				return 26;
			}
		}
		
		public string chr;
		/// <summary>
		/// Base-pair position compared within a chromosome and used for interpolation.
		/// </summary>
		public int position;
		public string id;
		/// <summary>
		/// Genetic map position in centimorgans, interpolated between neighbouring probes.
		/// </summary>
		public float cM;
		
	}
	#endregion
}
