/*
 * Hosts a page whose XAML bindings read from a MainViewModel passed in by the caller.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace SpindleBA
{
    /// <summary>
    /// Interaction logic for AdvancedPage.xaml
    /// </summary>
    public partial class AdvancedPage : Page
    {
        private MainViewModel _model;

        public AdvancedPage(MainViewModel model)
        {
            InitializeComponent();

            _model = model;

            // Set after InitializeComponent, so the loaded XAML elements bind to this model.
            this.DataContext = _model;
        }
    }
}
