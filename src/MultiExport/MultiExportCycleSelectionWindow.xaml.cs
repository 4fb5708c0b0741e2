/*
 * Dialog window that creates its view model before InitializeComponent, so the view model already
 * exists when the XAML loads. It hands the view model a dialog provider tied to this window.
 */
using DordeRo.DialogProvider;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.MultiExport
{
	/// <summary>
	/// Interaction logic for MultiExportCycleSelectionWindow.xaml
	/// </summary>
	public partial class MultiExportCycleSelectionWindow : Window
	{
		public MultiExportCycleSelectionWindow(ViewModels.MainViewModel mainViewModel, IMultiCycleExporter exporter)
		{
			ViewModel = new MultiExportViewModel(new Win32DialogProvider(this), mainViewModel, exporter);
			InitializeComponent();
		}

		public MultiExportViewModel ViewModel { get; }
	}
}
