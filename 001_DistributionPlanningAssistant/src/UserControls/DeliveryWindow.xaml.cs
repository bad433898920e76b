/*
 * Shows a customer's deliveries in a topmost window placed at a given screen point, with the
 * customer as its DataContext. While the window is open, it redraws its list box on each
 * CustomerChanged event, and it unsubscribes when closed.
 */
using DistributionPlanningAssistant.Model.Session;
using System;
using System.Windows;

namespace DistributionPlanningAssistant.UserControls
{
    /// <summary>
    /// Interaction logic for DeliveryWindow.xaml
    /// </summary>
    public partial class DeliveryWindow : Window
    {
        private Customer customer;

        public DeliveryWindow(Customer customer, Point position)
        {
            this.InitializeComponent();
            this.Topmost = true;
            this.Left = position.X;
            this.Top = position.Y;
            this.customer = customer;
            this.DataContext = customer;

            // Paired with the removal in OnClosed, so the customer does not keep a closed window
            // referenced.
            customer.CustomerChanged += Customer_CustomerChanged;
        }

        protected override void OnClosed(EventArgs e)
        {
            this.customer.CustomerChanged -= Customer_CustomerChanged;
            base.OnClosed(e);
        }

        private void Customer_CustomerChanged(object sender, EventArgs e)
        {
            // Refresh re-creates the item views, so changed delivery data shows without rebinding.
            this.CustomersListBox.Items.Refresh();
            this.CustomersListBox.InvalidateArrange();
            this.CustomersListBox.UpdateLayout();
        }    
    }
}
