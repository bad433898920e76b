/*
 * Order tile holding a Delivery as DataContext that starts a drag in the "Delivery" format;
 * StaticRoute's list shows no drop effect for that format.
 */
using DistributionPlanningAssistant.Model.Session;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DistributionPlanningAssistant.UserControls
{
    /// <summary>
    /// Interaction logic for UC_Order.xaml
    /// </summary>
    public partial class UC_Order : UserControl
    {
        public UC_Order()
        {
            InitializeComponent();
            DataContextChanged += UC_Order_DataContextChanged;
        }

        private void UC_Order_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        public UC_Order(Delivery delivery)
        {
            InitializeComponent();
            DataContext = delivery;
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            UC_Order uc = sender as UC_Order;
            // No drag begins while the pointer is over tbDeliveryNumber or tbCustomerCity, so
            // those fields keep their own mouse handling. Unlike UC_Customer, this handler never
            // marks the event handled.
            if (uc != null && e.LeftButton == MouseButtonState.Pressed && !tbDeliveryNumber.IsMouseOver && !tbCustomerCity.IsMouseOver)
            {
                DataObject data = new DataObject("Delivery", uc.DataContext);
                DragDrop.DoDragDrop(uc, data, DragDropEffects.Move);
            }
        }
    }
}
