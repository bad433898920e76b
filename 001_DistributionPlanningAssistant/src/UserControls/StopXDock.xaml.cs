/*
 * Drag source for one stop: moving with the left button pressed starts a move drag whose data
 * holds only the "Stop" format and the Stop from DataContext, which StaticRoute treats as a move.
 */
using DistributionPlanningAssistant.Model.Session;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DistributionPlanningAssistant.UserControls
{
    /// <summary>
    /// Interaction logic for StopXDock.xaml
    /// </summary>
    public partial class StopXDock : UserControl
    {
        public StopXDock()
        {
            InitializeComponent();
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            StopXDock s = sender as StopXDock;
            // No drag starts while TW reports an active selection.
            if (s != null && e.LeftButton == MouseButtonState.Pressed && !s.TW.IsSelectionActive)
            {
                Stop stop = DataContext as Stop;
                DataObject data = new DataObject("Stop", stop);
                DragDrop.DoDragDrop(s, data, DragDropEffects.Move);
                e.Handled = true;
            }
        }
    }
}
