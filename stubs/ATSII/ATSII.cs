// Stand-in for the ATS II host (its main window loads the report plug-ins) and for the members of
// its libraries that JobSummaryReport calls; ATSII.xml is its job database, report.cfg its report configuration.
using ATSIICore;
using ATSIICore.Data;
using ATSIICore.Jobs;
using ATSIICore.Report;
using ATSIICore.Report.Data;
using ATSIICore.UI;
using GenericGUI;
using Report;
using Report.View;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using XRite.Utility.Application;
using XRite.Utility.Collections;
using XRite.Utility.IniFile;
using XRite.Utility.Reporting;

namespace ATSII
{
	public class MainForm : Form
	{
		[STAThread]
		public static void Main() { Application.Run( new MainForm() ); }

		public MainForm()
		{
			Text = "ATS II";
			var reports = new ToolStripMenuItem( "Reports" );
			foreach( string file in Directory.GetFiles( AppDomain.CurrentDomain.BaseDirectory, "*Report.dll" ) )
			{
				foreach( Type type in Assembly.LoadFrom( file ).GetTypes().Where( t => typeof( IReport ).IsAssignableFrom( t ) && !t.IsAbstract ) )
				{
					var report = (IReport)Activator.CreateInstance( type );
					reports.DropDownItems.Add( report.GetName(), null, ( s, e ) => report.Run( this ) );
				}
			}
			MainMenuStrip = new MenuStrip();
			MainMenuStrip.Items.Add( reports );
			Controls.Add( MainMenuStrip );
		}
	}
}

namespace XRite.Localization
{
	public class ResourceBundleReport
	{
		public static ResourceBundleReport GetResourceBundle() { return new ResourceBundleReport(); }
		public string GetString( string key ) { return key; }
	}
}

namespace XRite.Utility
{
	public static class FileFinder
	{
		public static string GetReportStylesFullPath() { return Path.GetTempPath(); }
	}
}

namespace XRite.Utility.Application
{
	public enum EApplicationType { ATSII, Komori }

	public class ApplicationTypeModel
	{
		public EApplicationType ApplicationType { get { return EApplicationType.ATSII; } }
	}
}

namespace XRite.Utility.Collections
{
	public class Set : HashSet<string>
	{
		public Set( IEnumerable<string> items ) : base( items ) { }
	}
}

namespace XRite.Utility.IniFile
{
	public class INIFileFactory
	{
		private readonly FileLocationHelper locationHelper;
		public INIFileFactory( FileLocationHelper locationHelper ) { this.locationHelper = locationHelper; }
		public string CreateINIFile( string name ) { return Path.Combine( locationHelper.Folder, name ); }
	}
}

namespace XRite.Utility.Reporting
{
	public class ReportGenerator
	{
		private readonly string name;
		public ReportGenerator( string name ) { this.name = name; }

		public string Generate( XmlDocument document, string folder )
		{
			string path = Path.Combine( folder, name + ".xml" );
			document.Save( path );
			return path;
		}
	}
}

namespace GenericGUI
{
	public class FrmCheckList : Form
	{
		public readonly CheckedListBox List = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

		public FrmCheckList()
		{
			AcceptButton = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			Controls.Add( List );
			Controls.Add( (Button)AcceptButton );
		}
	}

	public class Shower
	{
		public Shower( Form form ) { }
		public static void PopupErrorMessageBox( string message, Exception exception ) { MessageBox.Show( message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error ); }
	}

	public class ShowerWaitDialog
	{
		public ShowerWaitDialog( IWin32Window parent ) { }
	}
}

namespace ATSIICore
{
	public static class ATSIIAppsHelper
	{
		public static XmlDocument GetSqlConnection()
		{
			var database = new XmlDocument();
			database.Load( AppDomain.CurrentDomain.BaseDirectory + "ATSII.xml" );
			return database;
		}
	}

	public class KomoriApplicationLevel { }

	public class AUIUtility
	{
		private readonly EApplicationType applicationType;
		public AUIUtility( KomoriApplicationLevel level, EApplicationType applicationType ) { this.applicationType = applicationType; }
		public bool IsKomoriApplication() { return applicationType == EApplicationType.Komori; }
	}

	public interface IConfigurationSettings { bool IsDensityOnly(); }

	public class ConfigurationSettingsFactory : IConfigurationSettings
	{
		public static IConfigurationSettings GetConfigurationSettings( EApplicationType applicationType ) { return new ConfigurationSettingsFactory(); }
		public bool IsDensityOnly() { return false; }
	}

	public class FileLocationHelper
	{
		public FileLocationHelper( bool isKomori, EApplicationType applicationType, bool isDensityOnly ) { }
		public string Folder { get { return AppDomain.CurrentDomain.BaseDirectory; } }
	}
}

namespace ATSIICore.Data
{
	public class JobDataSourceFactory
	{
		public DBJobInformationDataSource CreateJobDataSource() { return new DBJobInformationDataSource( ATSIIAppsHelper.GetSqlConnection() ); }
	}
}

namespace ATSIICore.JobList
{
	public class JobListFactory
	{
		public List<KeyValuePair<int, string>> CreateJobList()
		{
			return ATSIIAppsHelper.GetSqlConnection().SelectNodes( "/Jobs/Job" ).Cast<XmlElement>()
				.Select( job => new KeyValuePair<int, string>( int.Parse( job.GetAttribute( "Id" ) ), job.GetAttribute( "Name" ) ) ).ToList();
		}
	}
}

namespace ATSIICore.Jobs
{
	public class JobColorResultCalculator
	{
		public double Delta( double value, double target ) { return value - target; }
	}

	public class JobColorResultsAverager
	{
		public JobColorResultsAverager( JobColorResultCalculator calculator ) { }
		public double Average( IEnumerable<double> values ) { return values.Average(); }
	}

	public class JobLocker
	{
		public JobLocker( DBJobInformationDataSource jobDataSource, ShowerWaitDialog waitDialog ) { }
	}
}

namespace ATSIICore.UI
{
	public class FrmJobChooserView : FrmCheckList
	{
		public FrmJobChooserView() { Text = "Choose Jobs"; }
	}

	public class ModelJobChooser
	{
		public readonly List<KeyValuePair<int, string>> Jobs;
		public ModelJobChooser( List<KeyValuePair<int, string>> jobs ) { Jobs = jobs; }
	}

	public class ControllerJobChooser
	{
		public ControllerJobChooser( FrmJobChooserView view, ModelJobChooser model, Shower shower )
		{
			view.List.DisplayMember = "Value";
			foreach( var job in model.Jobs ) view.List.Items.Add( job );
		}
	}
}

namespace ATSIICore.Report
{
	public interface IReport
	{
		string GetName();
		void Run( IWin32Window parent );
	}

	public interface IReportBuilder
	{
		XmlDocument GenerateReport( int jobId, Set attributes );
		void PrepareForReport( string fileName );
	}

	public class ReportBuilderHelper
	{
		private readonly string name;
		private readonly DBJobInformationDataSource jobInformationDataSource;
		private readonly JobColorResultsAverager averager;
		private readonly JobColorResultCalculator calculator;
		private XmlDocument document;
		private XmlElement job;
		private Set attributes;

		public ReportBuilderHelper( string name, DBJobInformationDataSource jobInformationDataSource, DBJobInformationDataSource jobReportDataSource, JobColorResultsAverager averager, JobColorResultCalculator calculator, bool unused, int unusedId )
		{
			this.name = name;
			this.jobInformationDataSource = jobInformationDataSource;
			this.averager = averager;
			this.calculator = calculator;
		}

		public static Set GetReportAttributeTypesFromLocalMachineConfiguration( INIFileFactory iniFileFactory )
		{
			return new Set( File.ReadAllLines( iniFileFactory.CreateINIFile( "report.cfg" ) ).Where( line => line.Contains( "=" ) ).Select( line => line.Split( '=' )[0].Trim() ) );
		}

		public void InitReport( int jobId, Set attributes )
		{
			job = jobInformationDataSource.GetJob( jobId );
			this.attributes = attributes;
			document = new XmlDocument();
			document.AppendChild( document.CreateElement( "Report" ) );
			document.DocumentElement.SetAttribute( "Name", name );
		}

		private XmlElement Add( string element, string text )
		{
			var added = (XmlElement)document.DocumentElement.AppendChild( document.CreateElement( element ) );
			added.InnerText = text;
			return added;
		}

		private void CopyJobElements( string xpath )
		{
			foreach( XmlNode node in job.SelectNodes( xpath ) ) document.DocumentElement.AppendChild( document.ImportNode( node, true ) );
		}

		public void CreateCommonElements() { Add( "JobName", job.GetAttribute( "Name" ) ); }
		public void CreateColorPatchMap() { CopyJobElements( "Color" ); }
		public void CreateFrontSheetInformation() { CopyJobElements( "Sheet[@Side='Front']" ); }
		public void CreateBackSheetInformation() { CopyJobElements( "Sheet[@Side='Back']" ); }

		public void CalculateJobStatistics()
		{
			foreach( XmlElement color in job.SelectNodes( "Color" ) )
			{
				string colorName = color.GetAttribute( "Name" );
				double average = averager.Average( job.SelectNodes( "Sheet" ).Cast<XmlElement>().Select( sheet => double.Parse( sheet.GetAttribute( colorName ), CultureInfo.InvariantCulture ) ) );
				double delta = calculator.Delta( average, double.Parse( color.GetAttribute( "Target" ), CultureInfo.InvariantCulture ) );
				Add( "Statistic", string.Format( CultureInfo.InvariantCulture, "{0:0.00} {1:+0.00;-0.00}", average, delta ) ).SetAttribute( "Color", colorName );
			}
		}

		public void CreateAllAttributeElements()
		{
			foreach( string attribute in attributes ) Add( "Attribute", job.GetAttribute( attribute ) ).SetAttribute( "Name", attribute );
		}

		public void CreateJobStatusElement() { Add( "Status", job.GetAttribute( "Status" ) ); }
		public XmlDocument GetXmlDocument() { return document; }
	}
}

namespace ATSIICore.Report.Data
{
	public class DBJobInformationDataSource
	{
		private readonly XmlDocument database;
		public DBJobInformationDataSource( XmlDocument database ) { this.database = database; }
		public XmlElement GetJob( int jobId ) { return (XmlElement)database.SelectSingleNode( "/Jobs/Job[@Id='" + jobId + "']" ); }
	}

	public class ReportDataSourceFactory
	{
		public DBJobInformationDataSource CreateJobReportDataSource() { return new JobDataSourceFactory().CreateJobDataSource(); }
	}
}

namespace Report.View
{
	public class FrmReportOptions : FrmCheckList
	{
		public FrmReportOptions() { Text = "Report Options"; }
	}
}

namespace Report
{
	public class ReportOptionsModel { }

	public interface IReportOptionsDialogShower { Set ShowModal(); }

	public class ReportOptionsDialogShower : IReportOptionsDialogShower
	{
		private readonly Set attributeSet;
		private readonly FrmReportOptions form;
		private readonly IWin32Window parent;

		public ReportOptionsDialogShower( Set attributeSet, ReportOptionsModel model, FrmReportOptions form, string iniFile, IWin32Window parent )
		{
			this.attributeSet = attributeSet;
			this.form = form;
			this.parent = parent;
		}

		public Set ShowModal()
		{
			form.List.Items.Clear();
			foreach( string attribute in attributeSet ) form.List.Items.Add( attribute );
			return form.ShowDialog( parent ) == DialogResult.OK ? new Set( form.List.CheckedItems.Cast<string>() ) : null;
		}
	}

	public class ReportDensityOnlyController
	{
		public ReportDensityOnlyController( JobDataSourceFactory jobDataSourceFactory ) { }
	}

	public class StandardsReportController
	{
		private readonly FrmJobChooserView jobChooser;
		private readonly string stylesPath;
		private readonly ReportGenerator generator;
		private readonly IReportBuilder builder;
		private readonly IReportOptionsDialogShower optionsShower;

		public StandardsReportController( FrmJobChooserView jobChooser, DBJobInformationDataSource jobDataSource, string stylesPath, ReportGenerator generator, INIFileFactory iniFileFactory, ReportDataSourceFactory reportDataSourceFactory, IReportBuilder builder, Set attributeSet, IReportOptionsDialogShower optionsShower, ReportDensityOnlyController densityOnlyController, ShowerWaitDialog waitDialog, JobLocker jobLocker )
		{
			this.jobChooser = jobChooser;
			this.stylesPath = stylesPath;
			this.generator = generator;
			this.builder = builder;
			this.optionsShower = optionsShower;
		}

		public void Run()
		{
			if( jobChooser.ShowDialog() != DialogResult.OK ) return;
			Set attributes = optionsShower.ShowModal();
			if( attributes == null ) return;
			foreach( KeyValuePair<int, string> job in jobChooser.List.CheckedItems )
			{
				string file = generator.Generate( builder.GenerateReport( job.Key, attributes ), stylesPath );
				builder.PrepareForReport( file );
				MessageBox.Show( File.ReadAllText( file ), job.Value );
			}
		}
	}
}
