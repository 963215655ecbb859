using ATSIICore;
using ATSIICore.Jobs;
using ATSIICore.Report;
using ATSIICore.Report.Data;
using NUnit.Framework;
using Report;
using System.Xml;
using XRite.Utility.Collections;

namespace JobSummaryReport
{
	/// <summary>
	/// JobSummaryReportBuilder is the class responsible for building the report
	/// for the Jobs selected with the attributes selected.
	/// </summary>
	public class JobSummaryReportBuilder : IReportBuilder
	{
		/// <summary>report builder helper class.</summary>
		private readonly ReportBuilderHelper helper;

		/// <summary>Data source for getting job information.</summary>
		private readonly DBJobInformationDataSource jobInformationDataSource;

		/// <summary>
		/// Constructor for JobSummaryReportBuilder.
		/// </summary>
		/// <param name="helper">a helper class used for parts of the report building.</param>
		/// <param name="jobInformationDataSource">thing that gets job information.</param>
		public JobSummaryReportBuilder(ReportBuilderHelper helper, DBJobInformationDataSource jobInformationDataSource)
		{
			// Neither argument is checked for null, so a null only fails once GenerateReport uses
			// it.
			this.helper = helper;
			this.jobInformationDataSource = jobInformationDataSource;
		}

		/// <summary>
		/// This method prepares the report to be returned.
		/// </summary>
		/// <param name="jobId"> the id of the job.</param>
		/// <param name="attributes">the attributes to be used in the report.</param>
		/// <returns>A XML Document that contains the report.</returns>
		public XmlDocument GenerateReport(int jobId, Set attributes)
		{
			// init the report
			helper.InitReport(jobId, attributes);

			// create all the elements that don't rely on any color values specifically.
			helper.CreateCommonElements();

			// create the color patch map
			helper.CreateColorPatchMap();

			// create the front sheet information.
			helper.CreateFrontSheetInformation();

			// create the back sheet information.
			helper.CreateBackSheetInformation();

			// Calculate the average and delta for each color
			helper.CalculateJobStatistics();

			// create all the attribute elements.
			helper.CreateAllAttributeElements();

			// create the job status element.
			helper.CreateJobStatusElement();

			// The document is read only after every step has added its elements. InitReport runs
			// first because only it receives the job id and the attribute set.
			return helper.GetXmlDocument();
		}

		/// <summary>
		/// This method is used to do any work with the resulting file 
		/// after the reports been generated.
		/// </summary>
		/// <param name="fileName">fully qualified name of the file to be prepared.</param>
		public void PrepareForReport(string fileName)
		{
			
		}

		/// <summary>TestFixture for JobSummaryReportBuilder.</summary>
		[TestFixture]
		public class ReportBuilderTest
		{
			/// <summary> Tests the report of a job with one of its two attributes chosen.</summary>
			[Test]
			public void TestGenerateReport()
			{
				// This test needs a live SQL connection and a job with id 1. The asserts below
				// hold only for that job's stored data.
				var jobInformationDataSource = new DBJobInformationDataSource(ATSIIAppsHelper.GetSqlConnection());
				var jobColorResultCalculator = new JobColorResultCalculator();
				// Same helper arguments as Run (false, -1), except that the title is a literal
				// rather than GetName().
				var reportBuilder = new JobSummaryReportBuilder(new ReportBuilderHelper("Job Summary Report", jobInformationDataSource, new ReportDataSourceFactory().CreateJobReportDataSource(), new JobColorResultsAverager(jobColorResultCalculator), jobColorResultCalculator, false, -1), jobInformationDataSource);

				// Only "Customer" is chosen, so no other attribute element should be written.
				var report = reportBuilder.GenerateReport(1, new Set(new[] { "Customer" }));

				Assert.AreEqual("Northwind Books", report.SelectSingleNode("/Report/Attribute[@Name='Customer']").InnerText);
				// Press is not in the chosen set, so its node must be missing rather than empty.
				Assert.IsNull(report.SelectSingleNode("/Report/Attribute[@Name='Press']"));
				// The expected text joins two values, 1.49 and -0.01, with one space.
				Assert.AreEqual("1.49 -0.01", report.SelectSingleNode("/Report/Statistic[@Color='Magenta']").InnerText);
			}
		}
	}
}
