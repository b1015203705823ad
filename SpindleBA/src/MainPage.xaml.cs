using System.Windows.Controls;

namespace SpindleBA {
	/// <summary>
	/// Interaction logic for MainPage.xaml
	/// </summary>
	public partial class MainPage : Page {
		private MainViewModel _model;
		public MainPage(MainViewModel model) {
			InitializeComponent();

			_model = model;
			// Bindings in MainPage.xaml resolve against this model, so the page and the window
			// share one view model instance.
			DataContext = _model;
		}
	}
}
