/*
 * Lets the user split a stop's customer. It lists the customer's deliveries with checkboxes and
 * totals the PAL of the ticked ones. It then ends in one of two ways: full copy stores a typed
 * pallet count in PalToFullCopy, and selected copy moves the ticked deliveries into a new Customer
 * held in NewCustomer. Both set CloseByButton before closing, so the public fields hold the
 * outcome once the window has closed.
 */
using DistributionPlanningAssistant.Model.Session;
using DistributionPlanningAssistant.ViewModel;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;

namespace DistributionPlanningAssistant.UserControls
{
    /// <summary>
    /// Interaction logic for CopyCustomerWindow.xaml
    /// </summary>
    public partial class CopyCustomerWindow : Window
    {
        /// <summary>
        /// The customer of the stop being split; it is also the DataContext, so the list box binds
        /// to it.
        /// </summary>
        public Customer customer;
        /// <summary>
        /// Deliveries whose checkboxes are ticked, kept in step by the Checked and Unchecked
        /// handlers.
        /// </summary>
        private List<Delivery> SelectedDeliveries = new List<Delivery>();
        private VMMain VMMain;
        public Stop CurrentStop;
        public Customer NewCustomer;
        public int PalToFullCopy;
        /// <summary>
        /// Set to true by a copy button that produced a usable result; stays false if the window is
        /// closed any other way.
        /// </summary>
        public bool CloseByButton = false;

        /// <summary>
        /// Places the window at the given screen point; the other constructor centers it on screen
        /// instead.
        /// </summary>
        public CopyCustomerWindow(Stop currentStop, Point position, VMMain vmMain)
        {
            this.VMMain = vmMain; 
            this.Topmost = true;
            this.Left = position.X;
            this.Top = position.Y;
            this.customer = currentStop.Customer;
            this.CurrentStop = currentStop;
            this.DataContext = this.customer;
            // Removed again in OnClosed, so the customer's event does not keep a closed window
            // referenced.
            this.customer.CustomerChanged += Customer_CustomerChanged;
            this.SizeToContent = SizeToContent.WidthAndHeight;

            this.InitializeComponent();

            // Prefills the count with half the stop's PAL, for example 10 becomes 5; PalToMove
            // exists only after InitializeComponent.
            this.PalToMove.Text = (currentStop.PAL / 2).ToString();
        }

        public CopyCustomerWindow(Stop currentStop, VMMain vmMain)
        {
            this.VMMain = vmMain; 
            this.Topmost = true;
            this.customer = currentStop.Customer;
            this.CurrentStop = currentStop;
            this.DataContext = this.customer;
            this.customer.CustomerChanged += Customer_CustomerChanged;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.InitializeComponent();

            this.PalToMove.Text = (currentStop.PAL / 2).ToString();
        }
        
        protected override void OnClosed(EventArgs e)
        {
            this.customer.CustomerChanged -= Customer_CustomerChanged;
            base.OnClosed(e);
        }

        private void Customer_CustomerChanged(object sender, EventArgs e)
        {
            this.CustomersListBox.Items.Refresh();
            this.CustomersListBox.InvalidateArrange();
            this.CustomersListBox.UpdateLayout();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// The pattern matches any run of non-digits, so only all-digit text passes: "12" is
        /// allowed, "1a" and "-3" are rejected, and an empty string is allowed.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // Relies on the item template placing the CheckBox and a UC_Order as siblings in one
            // StackPanel; First throws if no UC_Order is there.
            CheckBox checkBox = sender as CheckBox;
            StackPanel stackPanel = checkBox.Parent as StackPanel;
            UC_Order uc_Order = stackPanel.Children.OfType<UC_Order>().First();
            Delivery des = uc_Order.DataContext as Delivery;

            SelectedDeliveries.Add(des);

            SelectedPalText.Text = SelectedDeliveries.Sum(d => d.PAL).ToString();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            CheckBox checkBox = sender as CheckBox;
            StackPanel stackPanel = checkBox.Parent as StackPanel;
            UC_Order uc_Order = stackPanel.Children.OfType<UC_Order>().First();
            Delivery des = uc_Order.DataContext as Delivery;

            // Remove drops the first matching entry, so the total below falls by that delivery's
            // PAL.
            SelectedDeliveries.Remove(des);

            SelectedPalText.Text = SelectedDeliveries.Sum(d => d.PAL).ToString();
        }

        private void FullCopy_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            int palToFullCopy;
            // Empty or non-integer text leaves the window open with nothing recorded.
            if (!int.TryParse(this.PalToMove.Text, out palToFullCopy)) return;
            this.PalToFullCopy = palToFullCopy;
            this.CloseByButton = true;
            this.Close();
        }

        private void SelectedCopy_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // A new customer with the same ID, flag, plan date and PL0D is built every time, even
            // when nothing is moved.
            this.NewCustomer = new Customer(this.customer.ID, this.customer.isTeldarel, this.customer.PlanForDate, this.customer.PL0D);
            if (!this.customer.HasCopy)
            {
                // Each delivery is removed from the original before it is added to the copy, so it
                // never belongs to both; nothing moves if the customer already has a copy.
                foreach (Delivery des in SelectedDeliveries)
                {
                    this.customer.RemoveDelivery(des);
                    this.NewCustomer.AddDelivery(des);
                }
            }
            this.CloseByButton = true;
            // The window still closes, but CloseByButton is false when nothing was selected or a
            // copy already existed.
            if (SelectedDeliveries.Count == 0 || this.customer.HasCopy) this.CloseByButton = false;
            this.Close();
        }

        /// <summary>
        /// Flips each CheckBox in the clicked row, which raises Checked or Unchecked and so updates
        /// the selection and its total.
        /// </summary>
        private void DataTemplate_Click(object sender, RoutedEventArgs e)
        {
            StackPanel stackPanel = (sender as Button).Content as StackPanel;

            foreach (var child in stackPanel.Children)
            {
                CheckBox cb = child as CheckBox;
                if (cb != null)
                {
                    if (cb.IsChecked.Value)
                    {
                        cb.IsChecked = false;
                    }
                    else
                    {
                        cb.IsChecked = true;
                    }
                }
            }
        }
    }
}
