using ATSIICore;
using ATSIICore.Data;
using ATSIICore.Jobs;
using ATSIICore.Report;
using ATSIICore.Report.Data;
using ATSIICore.UI;
using GenericGUI;
using NUnit.Framework;
using Report;
using Report.View;
using System;
using System.Windows.Forms;
using XRite.Localization;
using XRite.Utility;
using XRite.Utility.Application;
using XRite.Utility.Collections;
using XRite.Utility.IniFile;
using XRite.Utility.Reporting;

namespace JobSummaryReport
{
	/// <summary>
	/// This is a JobSummary Report that uses the report framework to get report
	/// functionality for allowing report attribute selection, job selection,
	/// error reporting, etc.
	/// </summary>
	public class JobSummaryReport : IReport
	{
		/// <summary>
		/// This method will be called to get the actual name of this report's menu item
		/// to be placed in the Reports menu.
		/// </summary>
		/// <returns>name of this report's menu item (i.e. Job Summary Report)</returns>
		public string GetName()
		{
			// The lookup key is also the expected text in TestGetName, so the test passes only
			// while the resource bundle returns the key's text unchanged. Run reuses this value as
			// the title given to ReportBuilderHelper.
			return ResourceBundleReport.GetResourceBundle().GetString( "Job Summary Report" );
		}

		/// <summary>
		/// This method will be called to show the report.  The report in this example
		/// will allow the user to select attributes to include in the report and which
		/// jobs to include.
		/// </summary>
		/// <param name="parent">parent window to use if the report has any dialogs that
		/// need to set the parent of.</param>
		public void Run( IWin32Window parent )
		{
			// Every failure, while wiring objects or inside standardsReportController.Run, is
			// caught below and shown in an error box, so Run never throws to the menu that calls
			// it.
			try
			{
				// create application type and determine the application level.
				EApplicationType applicationType = new ApplicationTypeModel().ApplicationType;

				// The same applicationType drives this utility, the configuration settings and the
				// file locator, so all three resolve files for one application type.
				AUIUtility auiUtility = new AUIUtility( new KomoriApplicationLevel(),applicationType );

				// This flag, the application type and the density-only setting together pick where
				// INIFileFactory looks, which decides the report.cfg and JobSummaryReport.ini read
				// below.
				bool isKomori = auiUtility.IsKomoriApplication();

				// need a configuration settings just to determine whether or not to only use density.
				IConfigurationSettings configurationSettings = ConfigurationSettingsFactory.GetConfigurationSettings(applicationType);

				// create our file locator object that provides the path to the files that we need.
				var iniFileFactory = new INIFileFactory(new FileLocationHelper(isKomori, applicationType, configurationSettings.IsDensityOnly()));

				//Initialize attributes from the report.cfg file
				var attributeSet = ReportBuilderHelper.GetReportAttributeTypesFromLocalMachineConfiguration( iniFileFactory );

				// create the job chooser.
				var frmJobChooserView = new FrmJobChooserView();

				// create shower..
				var jobChooserShower = new Shower( frmJobChooserView );

				// create the jobChooserModel
				var jobChooserModel = new ModelJobChooser( new ATSIICore.JobList.JobListFactory().CreateJobList() );

				// create the job chooser controller
				new ControllerJobChooser( frmJobChooserView, jobChooserModel, jobChooserShower );

				// create the FrmReportOptions
				var frmReportOptions = new FrmReportOptions();

				// report dialog.
				var waitDialog = new ShowerWaitDialog( null );

				// Kept in its own variable because it is used twice: to create jobDataSource here
				// and to build ReportDensityOnlyController further down.
				var jobDataSourceFactory = new JobDataSourceFactory();

				// job data source
				var jobDataSource = jobDataSourceFactory.CreateJobDataSource();

				// create the report generator
				var reportGenerator = new ReportGenerator( "JobSummaryReport" );

				// create the JobColorResultCalculator
				var jobColorResultCalculator = new JobColorResultCalculator();

				// create the JobColorResultsAverager
				var jobColorResultsAverager = new JobColorResultsAverager( jobColorResultCalculator );

				//data source factory
				var reportDataSourceFactory = new ReportDataSourceFactory();

				// data source
				var jobReportDataSource = reportDataSourceFactory.CreateJobReportDataSource();

				// make the job information data source.
				var jobInformationDataSource = new DBJobInformationDataSource( ATSIIAppsHelper.GetSqlConnection() );

				// create report builder.
				var reportBuilder = new JobSummaryReportBuilder(new ReportBuilderHelper(GetName(), jobInformationDataSource, jobReportDataSource, jobColorResultsAverager, jobColorResultCalculator, false, -1), jobInformationDataSource);

				// create the report options model
				var reportOptionsModel = new ReportOptionsModel();

				// create report option ini file
				var reportOptionsIniFile = iniFileFactory.CreateINIFile("JobSummaryReport.ini");

				// create the show modal logic.
				IReportOptionsDialogShower dlgShower = new ReportOptionsDialogShower(attributeSet, reportOptionsModel, frmReportOptions, reportOptionsIniFile, parent);

				// density only controller
				var reportDensityOnlyController = new ReportDensityOnlyController(jobDataSourceFactory);

				// create the job locker
				var jobLocker = new JobLocker(jobDataSource, waitDialog);
				
				// create the report controller
				var standardsReportController = new StandardsReportController(frmJobChooserView, jobDataSource, FileFinder.GetReportStylesFullPath(), reportGenerator, iniFileFactory, reportDataSourceFactory, reportBuilder, attributeSet, dlgShower, reportDensityOnlyController, waitDialog, jobLocker);

				// Run the standard report controller
				standardsReportController.Run();
				
			}
			catch(Exception e)
			{
				// popup an error message box with the message.
				Shower.PopupErrorMessageBox( e.Message, e );
			}
		}

		/// <summary>TestFixture for JobSummaryReport.</summary>
		[TestFixture]
		public class ReportTest
		{
			/// <summary>setup data for tests.</summary>
			private JobSummaryReport m_report;

			/// <summary>setup of test.</summary>
			[SetUp]
			public void SetUp()
			{
				// A new report per test keeps tests from sharing state.
				this.m_report = new JobSummaryReport();
			}

			/// <summary> Tests Name of report.</summary>
			[Test]
			public void TestGetName()
			{
				// test the name on the report returned for "Job Summary Report".
				Assert.AreEqual("Job Summary Report", this.m_report.GetName());
			}
		}
	}
}
