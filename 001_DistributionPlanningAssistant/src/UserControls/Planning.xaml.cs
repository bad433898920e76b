/*
 * Runs the planning screen. It builds a VMMain from either a session date or a loaded DataModel,
 * binds it as the data context, and turns user actions into view-model calls: dragging and
 * dropping stops and customers, toolbar buttons, and Ctrl+S. Several actions that open another
 * window or produce output first save the session through SaveManager, passing false for implicit
 * saves and true for explicit ones. The session is also saved when the dispatcher shuts down. Drag
 * data travels under three format keys, "Stop", "Customer" and "CustomerS", which the drop
 * handlers check in turn.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DistributionPlanningAssistant.ViewModel;
using DistributionPlanningAssistant.Utilities;
using log4net;
using System.Collections.Generic;
using SRTools;
using System.Data.Entity;
using DistributionPlanningAssistant.Model.Session;
using System.Data.Common;
using DistributionPlanningAssistant.Model.Model;
using DistributionPlanningAssistant.ImportWindows.Windows;
using System.IO;

namespace DistributionPlanningAssistant.UserControls
{
    /// <summary>
    /// Interaction logic for Planning.xaml
    /// </summary>
    public partial class Planning : UserControl
    {
        /// <summary>
        /// The one view model, built in the constructor and used by every handler; GetModel returns
        /// the DataModel that saves, reports and the About box read.
        /// </summary>
        private VMMain VM;

        public Planning(DateTime dateTime)
        {
            InitializeComponent();
            VM = new VMMain(dateTime);
            DataContext = VM;
            SetKeyBindsAndEvents();
            // Clearing first leaves ascending NodeName as the only sort on the tree's items,
            // whatever was set before.
            this.Tree.Items.SortDescriptions.Clear();
            this.Tree.Items.SortDescriptions.Add(new SortDescription("NodeName", ListSortDirection.Ascending));
        }
        /// <summary>
        /// Resumes a session from a deserialized DataModel, as Startup.LoadSession does; the setup
        /// is otherwise the same as the date constructor.
        /// </summary>
        public Planning(DataModel dataModel)
        {
            InitializeComponent();
            VM = new VMMain(dataModel);
            DataContext = VM;
            SetKeyBindsAndEvents();
            this.Tree.Items.SortDescriptions.Clear();
            this.Tree.Items.SortDescriptions.Add(new SortDescription("NodeName", ListSortDirection.Ascending));
        }
        private void SetKeyBindsAndEvents()
        {
            // The Ctrl+S gesture belongs to a new RoutedCommand that is handled by this control's
            // CommandBindings, so it works while keyboard focus is within the control and runs the
            // explicit save.
            RoutedCommand refresh = new RoutedCommand();
            refresh.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(refresh, new ExecutedRoutedEventHandler(SaveSession)));
            // Registers the implicit save for application shutdown; OnVisualParentChanged removes
            // it again.
            Dispatcher.ShutdownStarted += AutoSaveSession;
        }

        /// <summary>
        /// Dropping a stop back onto the orders list removes it from its route. The customer
        /// returns to the view model's list only when it had no copy, and HasCopy is read before
        /// RemoveStop so it reflects the state before removal.
        /// </summary>
        private void Orders_Drop(object sender, DragEventArgs e)
        {
            Stop Stop = e.Data.GetData("Stop") as Stop;
            if (Stop != null)
            {
                var hasCopy = Stop.Customer.HasCopy;
                Stop.Route.RemoveStop(Stop.Customer,false);
                if(!hasCopy)
                {
                    VM.AddOrMergeCustomer(Stop.Customer);
                }
            }
        }

        private void Orders_DragOver(object sender, DragEventArgs e)
        {
            // The drop is shown as allowed, as a move, only for data offered under the "Customer"
            // format; anything else shows no-drop.
            e.Effects = DragDropEffects.None;
            if (e.Data.GetData("Customer") != null)
            {
                e.Effects = DragDropEffects.Move;
            }
        }
        private void LoadAllMD(object sender, RoutedEventArgs e)
        {
            // Opens TileManager with true and waits for it; nothing is saved or refreshed around
            // it, unlike LoadLocal_Click.
            TileManager windows = new TileManager(true);
            windows.ShowDialog();
        }
        private void LoadLocal_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current state before the modal window opens; on its Closing event
            // UpdateModel saves again and then calls VM.UpdateModel.
            SaveManager.SaveSession(VM.GetModel(), false);
            TileManager windows = new TileManager();
            windows.Closing += UpdateModel;
            windows.ShowDialog();
        }
        //Planning zastąpiony w oknie (Startup: inna sesja) nie zapisuje już swojej sesji przy zamknięciu
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (VisualParent == null)
                Dispatcher.ShutdownStarted -= AutoSaveSession;
        }

        private void AutoSaveSession(object sender, EventArgs e)
        {
            SaveManager.SaveSession(VM.GetModel(), false);
        }
        private void SaveSession(object sender, EventArgs e)
        {
            SaveManager.SaveSession(VM.GetModel(), true);
        }
        /// <summary>
        /// Same explicit save as SaveSession, with the command-handler signature.
        /// </summary>
        private void SaveSessionKeyBind(object sender, ExecutedRoutedEventArgs e)
        {
            SaveManager.SaveSession(VM.GetModel(), true);
        }
        private void UpdateModel(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                // The explicit save runs before VM.UpdateModel, so the current model is written
                // out before the view model changes.
                SaveSession(this, new EventArgs());
                VM.UpdateModel();
            }
        }
        private void Button_Drop(object sender, DragEventArgs e)
        {
            DataObject databack = e.Data as DataObject;

            // The three formats are checked independently, so data carrying more than one of them
            // triggers an AddRoute call for each.
            Stop Stop = e.Data.GetData("Stop") as Stop;
            if (Stop != null)
            {
                // ContainsText on the dragged DataObject tells whether text was also offered, and
                // that flag is passed to AddRoute.
                VM.AddRoute(Stop.Customer, databack.ContainsText(), Stop);
            }

            Customer singleCustomer = e.Data.GetData("Customer") as Customer;
            if (singleCustomer != null)
            {
                VM.AddRoute(singleCustomer, databack.ContainsText(), null);
            }

            List<Customer> SingleCustomerS = e.Data.GetData("CustomerS") as List<Customer>;
            if (SingleCustomerS != null)
            {
                // "CustomerS" carries the list built by Plod_MouseMove and goes to the list
                // overload of AddRoute.
                VM.AddRoute(SingleCustomerS);
            }
        }
        private void Startup(object sender, RoutedEventArgs e)
        {
            // Saves before opening Startup, because choosing a new or saved session there clears
            // the main window's panel and replaces this control.
            SaveManager.SaveSession(VM.GetModel(), false);
            Startup startup = new Startup(Window.GetWindow(this) as MainWindow);
            startup.ShowDialog();
        }

        private void Plod_MouseMove(object sender, MouseEventArgs e)
        {
            // While the left button is held over a tree node, a drag starts that carries every
            // customer from the node's GetCustomers under "CustomerS", which Button_Drop accepts;
            // DoDragDrop returns only when the drag ends.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                StackPanel sp = sender as StackPanel;
                if (sp != null)
                {
                    CustomerTree plod = sp.DataContext as CustomerTree;
                    if (plod != null)
                    {
                        DataObject dragdataobject = new DataObject("CustomerS", plod.GetCustomers());
                        DragDrop.DoDragDrop(sp, dragdataobject, DragDropEffects.Move);
                    }
                }
            }
        }

        private void ShowCustomers_Click(object sender, RoutedEventArgs e)
        {
            CustomersWindow customers = new CustomersWindow(VM);
            customers.Show();
        }

        private void DownloadSAP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RunSAPScript.RunScript();
                // Waits a fixed 10 seconds on the UI thread, then looks for Dane_SAP.csv under
                // TransportTelvovik\Source in the parent of the application's base directory. If
                // the file is absent, this is raised as an error and shown in the message box.
                System.Threading.Thread.Sleep(10000);
                if(File.Exists(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\TransportTelvovik\Source\Dane_SAP.csv") == false)
                {
                    throw new Exception("There was an error while downloading data from SAP. Please try again.");
                }
            } catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error!");
            }
        }

        private void CreateReports_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saves implicitly, then generates reports from the same model the view model
                // holds.
                SaveManager.SaveSession(VM.GetModel(), false);
                Reports.ReportGenerator report = new Reports.ReportGenerator(VM.GetModel());
                report.GenerateReport();
                MessageBox.Show("Reports are ready on Desktop in folder DPAReports");
            }
            catch (Exception ex)
            {
                String message = ex.Message;
                // Only one level of inner exception is added, appended straight after the outer
                // message with no separator.
                if(ex.InnerException != null)
                {
                    message += ex.InnerException.Message;
                }
                MessageBox.Show("Can't create reports" + Environment.NewLine + message);
            }
        }

        private void CheckAllToReport(object sender, RoutedEventArgs e)
        {
            var routesResult = MessageBox.Show("Are you sure to check all routes to export?", "Check all Routes to export", MessageBoxButton.YesNo);
            if (routesResult == MessageBoxResult.Yes)
            {
                // On Yes, every built route gets WasReported reset to false, which marks it again
                // for export; routes that are not built are left alone.
                var listOfRoutes = VM.Routes.Where(r => r.IsBuilt == true).ToList();

                foreach (var route in listOfRoutes)
                {
                    route.Route.WasReported = false;
                }
            }
        }
        /// <summary>
        /// Recurses only through item containers that already exist; ContainerFromItem returns null
        /// for items whose containers have not been generated, so those branches are skipped.
        /// </summary>
        private void ExpandAll(ItemsControl items, bool expand)
        {
            foreach (var subitem in items.Items)
            {
                ItemsControl childControl = items.ItemContainerGenerator.ContainerFromItem(subitem) as ItemsControl;
                if (childControl != null)
                {
                    TreeViewItem tvi = childControl as TreeViewItem;
                    if (tvi != null)
                    {
                        tvi.IsExpanded = expand;
                    }
                    ExpandAll(childControl, expand);
                }
            }
        }

        private void btnExpandAll_Click(object sender, RoutedEventArgs e)
        {
            // Expands each root container, then walks its realized descendants.
            foreach (var item in Tree.Items)
            {
                TreeViewItem tvi = Tree.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (tvi != null)
                {
                    tvi.IsExpanded = true;
                    ExpandAll(tvi, true);
                }
            }
        }
        
        private void btnHideAll_Unchecked(object sender, RoutedEventArgs e)
        {
            // The same walk as btnExpandAll_Click, collapsing every node; it runs when the toggle
            // is unchecked.
            foreach (var item in Tree.Items)
            {
                TreeViewItem tvi = Tree.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (tvi != null)
                {
                    tvi.IsExpanded = false;
                    ExpandAll(tvi, false);
                }
            }
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("Distribution Planning Assistatnt");
            sb.AppendLine($"Version: {VM.GetModel().Version}");
            sb.AppendLine();
            sb.AppendLine("Zallanex & Solnoza Software s.c. 2018");
            sb.AppendLine("https://www.vendor.example");
            sb.AppendLine("support@vendor.example  +00 000 000 000");
            MessageBox.Show(sb.ToString(), "About DPA", MessageBoxButton.OK);
        }

        private void CheckCustomers_Click(object sender, RoutedEventArgs e)
        {
            VM.CheckCustomersRouteFlag();
        }
    }
}
