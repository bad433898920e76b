/*
 * Customer tile that starts a "Customer" drag on mouse move with the left button down and opens a
 * DeliveryWindow on double-click. The parameterless constructor hooks an empty DataContextChanged
 * handler, while the Customer constructor sets DataContext directly without that hook.
 */
using DistributionPlanningAssistant.Model.Session;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DistributionPlanningAssistant.UserControls
{
    /// <summary>
    /// Interaction logic for UC_Customer.xaml
    /// </summary>
    public partial class UC_Customer : UserControl
    {
        public UC_Customer()
        {
            InitializeComponent();
            DataContextChanged += UC_Customer_DataContextChanged;
        }

        private void UC_Customer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        public UC_Customer(Customer customer)
        {
            InitializeComponent();
            DataContext = customer;
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            UC_Customer c = sender as UC_Customer;
            if (c != null && e.LeftButton == MouseButtonState.Pressed)
            {
                // The data carries no text, so StaticRoute's drop adds the customer with the copy
                // flag false.
                DataObject data = new DataObject("Customer", c.DataContext);
                DragDrop.DoDragDrop(c, data, DragDropEffects.Move);
            }
            e.Handled = true;
        }

        private void Customer_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Customer customer = DataContext as Customer;
            Point pointToWindow = this.PointToScreen(e.GetPosition(this));
            DeliveryWindow window = new DeliveryWindow(customer, pointToWindow);
            // Show is non-modal, so each double-click opens another window at the click's screen
            // position.
            window.Show();
        }
    }
}
