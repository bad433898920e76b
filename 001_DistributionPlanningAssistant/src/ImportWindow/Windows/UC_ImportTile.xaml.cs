/*
 * Hosts one tile's buttons and hands each click to the TileOperations given to the constructor,
 * while its creator sets the TileInfo as DataContext. ProcessData errors are shown in a message
 * with their stack trace. View and Edit both call ManageData, which picks read-only mode from
 * IsEditable.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ImportWindow
{
    /// <summary>
    /// Interaction logic for UC_ImportTile.xaml
    /// </summary>
    public partial class UC_ImportTile : UserControl
    {
        private TileOperations _operations;

        public UC_ImportTile(TileOperations operations)
        {
            InitializeComponent();
            _operations = operations;
        }

        private void btn_ProcessData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _operations.ProcessData();
            }
            catch (Exception ex)
            {
                // Passing true captures file names and line numbers, which are only available when
                // debug symbols are present.
                StackTrace t = new StackTrace(ex, true);
                StackFrame[] frames = t.GetFrames();
                StringBuilder sb = new StringBuilder();
                foreach (var item in frames)
                {
                    sb.Append(item.GetFileName() + " " + item.GetFileLineNumber());
                }
                MessageBox.Show("Error in Processing Data. " + ex.Message + ex.InnerException?.Message + Environment.NewLine + t.ToString() + Environment.NewLine + sb.ToString(), "Error", MessageBoxButton.OK);
            }
        }


        private void btn_ViewData_Click(object sender, RoutedEventArgs e)
        {
            // Unlike ProcessData, exceptions from ManageData are not caught here.
            _operations.ManageData();
        }

        private void btn_EditData_Click(object sender, RoutedEventArgs e)
        {
            _operations.ManageData();
        }


       
    }
}
