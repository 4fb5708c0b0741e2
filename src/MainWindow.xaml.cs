/*
 * Main window that creates its view model before InitializeComponent, so ViewModel is already set
 * when the XAML loads.
 */
using DordeRo.DialogProvider;
using DordeRo.ViewModels;
using System.Windows;

namespace DordeRo
{
    public partial class MainWindow : Window
    {
        public MainViewModel ViewModel { get; }

        public MainWindow()
        {
            ViewModel = new MainViewModel(new Win32DialogProvider(this));
            InitializeComponent();
        }
    }
}
