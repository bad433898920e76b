/*
 * Code-behind for a route panel whose DataContext is expected to be a RouteVM; nearly every
 * handler casts DataContext and forwards work to that view model. Drag and drop is the main path:
 * the lvRouteOrders list accepts data in the "Stop", "Customer" and "CustomerS" formats, and
 * whether text travels with the data decides copy versus move. CanDragAndDrop switches drops on or
 * off. The remaining handlers color pallet counts against truck capacity, restrict input, and pass
 * build, activate, delete and TSP choices to the view model.
 */
using DistributionPlanningAssistant.Model.Session;
using DistributionPlanningAssistant.Utilities;
using DistributionPlanningAssistant.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace DistributionPlanningAssistant.UserControls
{
    /// <summary>
    /// Interaction logic for StaticRoute.xaml
    /// </summary>
    public partial class StaticRoute : UserControl
    {
        public bool CanDragAndDrop
        {
            get { return (bool)GetValue(CanDragAndDropProperty); }
            set { SetValue(CanDragAndDropProperty, value); }
        }
        /// <summary>
        /// Defaults to false; the callback copies each new value into lvRouteOrders.AllowDrop, so
        /// the list only takes drops while this is true.
        /// </summary>
        public static readonly DependencyProperty CanDragAndDropProperty = DependencyProperty.Register(
            nameof(CanDragAndDrop), typeof(bool), typeof(StaticRoute),
            new PropertyMetadata(false, CanDragAndDropHandler));

        public static void CanDragAndDropHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((StaticRoute)sender).lvRouteOrders.AllowDrop = (bool)e.NewValue;
        }

        public StaticRoute()
        {
            InitializeComponent();
            // The change callback doesn't fire for the default value, so AllowDrop is synced once
            // here after the list exists.
            lvRouteOrders.AllowDrop = CanDragAndDrop;
        }

        /// <summary>
        /// The KM and DC handlers only recolor the two boxes and toggle cbXdockGlobal, hidden for
        /// KM and shown for DC; neither unchecks the other.
        /// </summary>
        private void cbKM_Checked(object sender, RoutedEventArgs e)
        {
            ((CheckBox)sender).Foreground = Brushes.ForestGreen;
            cbDC.Foreground = Brushes.Black;
            cbXdockGlobal.Visibility = Visibility.Collapsed;
        }

        private void cbDC_Checked(object sender, RoutedEventArgs e)
        {
            ((CheckBox)sender).Foreground = Brushes.ForestGreen;
            cbKM.Foreground = Brushes.Black;
            cbXdockGlobal.Visibility = Visibility.Visible;
        }

        private void lvRouteOrders_Drop(object sender, DragEventArgs e)
        {
            // Each format is checked separately, so one drop carrying several formats runs several
            // branches in order: stop, customer, customer list.
            RouteVM rvm = DataContext as RouteVM;

            DataObject data = e.Data as DataObject;

            Customer customer = e.Data.GetData("Customer") as Customer;

            Stop stop = e.Data.GetData("Stop") as Stop;

            List<Customer> customers = e.Data.GetData("CustomerS") as List<Customer>;

            if (stop != null)
            {
                // ContainsText is the copy flag; the drag started by StopXDock holds only "Stop",
                // so it lands in the move branch.
                if (data.ContainsText())//demand copy a stop? 
                {
                    Point pointToWindow = this.PointToScreen(e.GetPosition(this));

                    CopyCustomerWindow cw = new CopyCustomerWindow(stop, pointToWindow, rvm.vmMain);
                    cw.ShowDialog();

                    if (cw.CloseByButton)
                    {
                        if (cw.NewCustomer != null)    //if new customer is created copy stop
                        {                           
                            rvm.Drop(cw.NewCustomer, false);
                            //Print annotation about copying customer
                            RouteAdnotation.PrintAdnotations(cw.customer, stop.Route, cw.NewCustomer, rvm.Route);
                        }
                        else    //just copy a stop
                        { 
                            // Inside this branch ContainsText is always true, so the stop goes in
                            // as a copy with the pallet count chosen in the dialog.
                            rvm.Drop(cw.CurrentStop, data.ContainsText(), cw.PalToFullCopy);                           
                        }
                    }
                }
                else//move a stop
                {
                    rvm.Drop(stop, data.ContainsText(), stop.PAL);
                }
            }

            if (customer != null)//dragged from customer list?
            {
                rvm.Drop(customer, data.ContainsText());
            }

            if(customers!=null)//dragged a whole group of customers?
            {
                foreach (Customer cust in customers)
                {
                    // Group members are dropped one by one in list order, each with the copy flag
                    // false.
                    rvm.Drop(cust, false);
                }
            }
            e.Handled = true;
        }

        private void lvRouteOrders_DragOver(object sender, DragEventArgs e)
        {
            // Only the three formats read in the drop handler get a move cursor; a "Delivery" drag
            // from UC_Order gets None.
            e.Effects = DragDropEffects.None;

            if (e.Data.GetData("Customer") != null||e.Data.GetData("CustomerS")!=null||e.Data.GetData("Stop") != null)
                e.Effects = DragDropEffects.Move;
        }

        /// <summary>
        /// Tracks the row under the pointer; IndexOf gives -1 if the item isn't in the list.
        /// Marking the event handled stops an outer DragOver handler such as StaticRoute_DragOver
        /// from resetting it to -1.
        /// </summary>
        private void ItemsControl_DragOver(object sender, DragEventArgs e)
        {
            (DataContext as RouteVM).SelectedStop = lvRouteOrders.Items.IndexOf((sender as ListBoxItem).DataContext);
            e.Handled = true;
        }

        private void Pal_TargetUpdated(object sender, DataTransferEventArgs e)//Checking truck capacity
        {
            TextBlock tb = (TextBlock)sender;
            decimal pal;

            // Text that doesn't parse leaves the old background. Only a count strictly above
            // capacity is flagged: with TruckCapacity 33, "34" turns orange and "33" gets the
            // workspace color.
            if (decimal.TryParse(tb.Text, out pal))
            {
                RouteVM rvm = DataContext as RouteVM;
                if(pal > rvm.Route.TruckCapacity)
                {
                    tb.Background = (Brush)new BrushConverter().ConvertFrom("#f96706");
                }
                else
                {
                    tb.Background = new SolidColorBrush(SystemColors.AppWorkspaceColor);
                }
            }           

        }
      
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RouteVM rvm = DataContext as RouteVM;
            if (rvm.IsWork)
            {
                // A central xDock route is refused with a message, and not built, while any of its
                // stops has isXdockStop set.
                if (rvm.Route.IsXDockCentral == true)
                {
                    bool containsXdockStop = rvm.Route.Stops.Exists(s => s.isXdockStop == true);
                    if (containsXdockStop == true)
                    {
                        MessageBox.Show("Central xDock Route can not contain local xDock Stops", "Route Incosistency");
                        return;
                    }
                }
                rvm.BuildRoute();
            }
            else
            {
                // The same button activates a route that isn't in work mode instead of building
                // it.
                rvm.ActivateRoute();
            }
           
        }

        private void tbNotes_KeyDown(object sender, KeyEventArgs e)
        {
            // Text typed without pressing Enter never reaches the route.
            if (e.Key == Key.Return)//enter - push the text to Route.Annotation
            {
               (DataContext as RouteVM).Route.Annotation = (sender as TextBox).Text;
            }
        }

        private void btn_DeleteRoute_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult msgResult = MessageBox.Show("Are you sure you want to delete route?", "Delete Route", MessageBoxButton.YesNo);
            // Any answer but Yes cancels the delete.
            if (msgResult != MessageBoxResult.Yes)
                return;
            RouteVM rvm = DataContext as RouteVM;
            rvm.DeleteRoute(rvm);
        }
        private void StaticRoute_DragOver(object sender, DragEventArgs e)
        {
            (DataContext as RouteVM).SelectedStop = -1;
            e.Handled = true;
        }

        /// <summary>
        /// Costs are recalculated every time the list opens, before the user picks an option.
        /// </summary>
        private void cbTSP_DropDownOpened(object sender, EventArgs e)
        {
         (DataContext as RouteVM).CostTSPCalculator();
        }

        /// <summary>
        /// A cleared selection or an item that isn't a TSP reaches SetTspToRoute as null.
        /// </summary>
        private void cbSelectionChangedTSP(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as RouteVM).SetTspToRoute((sender as ComboBox).SelectedItem as TSP);
        }

        //Validator for Truck capacity
        private void Numeric_Validator(object sender, TextChangedEventArgs e)
        {
            TextBox Capacity = (sender as TextBox);
            // Accepts empty text or one or two digits, and only the first change is undone. Typing
            // "3" after "12" gives "123" with offset 2 and length 1, so the text goes back to "12"
            // with the caret at 2.
            if (!Regex.IsMatch(Capacity.Text, @"^(\d{0,2})$")) //from 0 to 99
            {
                //usuwamy wpisany (wklejony) tekst, a nie ostatni znak
                TextChange change = e.Changes.First();
                Capacity.Text = Capacity.Text.Remove(change.Offset, change.AddedLength);
                Capacity.CaretIndex = change.Offset;
            }
            e.Handled = true;
        }

        private void Time_Validator(object sender, RoutedEventArgs e)
        {
            TextBox Time = (sender as TextBox);
            // The text is replaced by whatever ValidateTime returns for it.
            string value = TimeValidator.ValidateTime(Time.Text, true);
            Time.Text = value;
        }
    }
}
