/*
 * Shows the main window bound to the view model, gives the model the window's native handle, and
 * lets the user drag the window by its background.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SpindleBA {
	/// <summary>
	/// Interaction logic for MainView.xaml
	/// </summary>
	public partial class MainView : Window {
		private MainViewModel _model;
		public MainView() {
			InitializeComponent();
		}

		public MainView(MainViewModel model) : this() {
			_model = model;
			DataContext = _model;
			var helper = new WindowInteropHelper(this);
			// EnsureHandle creates the native handle before the window is shown, so the model gets
			// a valid handle at construction.
			_model.ViewWindowHandle = helper.EnsureHandle();
		}

		private void Background_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			DragMove();
		}
	}
}
