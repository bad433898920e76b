/*
 * Configures log4net from the application config, then shows the Startup dialog modally from the
 * constructor, so construction waits until it closes. On closing, every other window is closed
 * from the last one down to index 1, going backwards because closed windows leave the collection.
 */
using DistributionPlanningAssistant.UserControls;
using System.Windows;
using System.Windows.Controls;
using log4net.Config;

namespace DistributionPlanningAssistant
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            XmlConfigurator.Configure();

            Startup st = new Startup(this);
            st.ShowDialog();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            for (int intCounter = System.Windows.Application.Current.Windows.Count - 1; intCounter >= 1; intCounter--)
                System.Windows.Application.Current.Windows[intCounter].Close();
        }
    }
}
