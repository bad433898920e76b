/*
 * Window that uses the passed main view model as its data context and also keeps a private
 * reference to it.
 */
using DistributionPlanningAssistant.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace DistributionPlanningAssistant.UserControls
{
    /// <summary>
    /// Interaction logic for CustomersWindow.xaml
    /// </summary>
    public partial class CustomersWindow : Window
    {
        private VMMain VM;
        public CustomersWindow(VMMain mainViewModel)
        {
            VM = mainViewModel;
            // The data context is set before InitializeComponent, so bindings parsed from the XAML
            // already resolve against the view model.
            DataContext = mainViewModel;
            InitializeComponent();
        }

    }
}
