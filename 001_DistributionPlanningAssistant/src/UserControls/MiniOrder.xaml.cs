/*
 * A card for one Stop that can be dragged to move the stop, or double-clicked to open a
 * DeliveryWindow for its customer. The Stop field comes from the constructor argument or, with the
 * parameterless constructor, from the assigned DataContext. A drag carries the Stop under the
 * "Stop" data format.
 */
using DistributionPlanningAssistant.Model.Session;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace DistributionPlanningAssistant.UserControls
{
    /// <summary>
    /// Логика взаимодействия для MiniOrder.xaml
    /// </summary>
    public partial class MiniOrder : UserControl
    {
        private Stop Stop;

        public MiniOrder()
        {
            InitializeComponent();
            // Only this constructor tracks DataContext; assigning a non-Stop object sets Stop to
            // null.
            this.DataContextChanged += MiniOrder_DataContextChanged;
        }

        private void MiniOrder_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Stop = this.DataContext as Stop;
        }

        public MiniOrder(Stop stop)
        {
            InitializeComponent();
            this.Stop = stop;
            // The DataContext here is the customer, and because this constructor does not
            // subscribe to DataContextChanged, Stop keeps the stop that was passed in.
            this.DataContext = stop.Customer;
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            MiniOrder card = sender as MiniOrder;

            if (card != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
                {
                    // No drag starts while the user is editing or pointing at the inner time,
                    // date, cross-dock or PAL controls, or while the stop's route is being built.
                    if (!card.tbTimeWindows.IsSelectionActive 
                        && !card.DeliveryDateFromFresh.IsMouseOver 
                        && !card.ViewboxDatepicker.IsMouseOver 
                        && !card.cbXdockLocal.IsMouseOver
                        && !card.chbXdockLocal.IsMouseOver
                        && !PALonCopy.IsMouseOver
                        && !Stop.Route.isBuildRoute)
                    {
                        DataObject dragData = new DataObject("Stop", this.Stop);
                        if (e.RightButton == MouseButtonState.Pressed)
                        {
                            // A right-button drag also carries the customer's tooltip as plain
                            // text.
                            dragData.SetText(this.Stop.Customer.ToolTip);
                        }
                        DragDrop.DoDragDrop(card, dragData, DragDropEffects.Move);
                    }
                }
            }
            // The event is marked handled even when no drag starts.
            e.Handled = true;
        }

        public void MiniOrder_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            Customer customer = Stop.Customer;
            Point position = this.PointToScreen(e.GetPosition(this));
            DeliveryWindow deliveryWindow = new DeliveryWindow(customer, position);           
            deliveryWindow.Show();

        }       

    }
}
