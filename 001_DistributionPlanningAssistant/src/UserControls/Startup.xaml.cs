/*
 * Provides the session picker window. It lists save files from the ManualSaves and AutoSaves
 * folders, lets the user start a new session for a date or load a selected save, and puts the
 * resulting Planning control into the main window's MainPanel as its only child. The radio buttons
 * switch the list between manual and automatic saves, and each switch rescans both folders. If the
 * window closes without a choice while the panel is empty, the main window closes too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DistributionPlanningAssistant.Utilities;
using DistributionPlanningAssistant.Model.Session;
using System.IO;
using System.Data.Entity;
using System.ComponentModel;
using DistributionPlanningAssistant.Model.Model;

namespace DistributionPlanningAssistant.UserControls
{
    /// <summary>
    /// Interaction logic for Startup.xaml
    /// </summary>
    public partial class Startup : Window
    {
        private MainWindow MainWindow;
        private List<SaveFile> SaveFiles;

        /// <summary>
        /// Set only when a session has been placed in the panel; Window_Closed reads it.
        /// </summary>
        private bool somethingWasChosen;

        public Startup(MainWindow mainWindow)
        {
            InitializeComponent();
            ResizeMode = ResizeMode.NoResize;
            this.MainWindow = mainWindow;
            GetFileLists();
            // The first list holds both kinds of save, newest ForDate first.
            lvSaves.ItemsSource = SaveFiles.OrderByDescending(x => x.ForDate);
            lvSaves.Items.SortDescriptions.Add(new SortDescription("ForDate", ListSortDirection.Descending));
            Manual.IsChecked = true;
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor())
            {
                MainWindow.MainPanel.Children.Clear();
                // SelectedDate.Value throws InvalidOperationException when no date is picked.
                MainWindow.MainPanel.Children.Add(new Planning(dpSessionDate.SelectedDate.Value));
                somethingWasChosen = true;
                this.Close();
            }
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            LoadSession();
        }

        private class SaveFile
        {
            public string FullPath { get; }
            public string FileName { get; }
            public DateTime ForDate { get; }
            public bool IsManual { get; }


            /// <summary>
            /// ForDate comes from the file name, not from the file's contents or timestamps.
            /// </summary>
            public SaveFile(string path)
            {
                this.FullPath = path;
                this.FileName = Path.GetFileName(path);
                // Any name containing "auto" counts as an automatic save, whichever folder it came
                // from.
                if(FileName.Contains("auto"))
                {
                    IsManual = false;
                } else
                {
                    IsManual = true;
                }
                if (IsManual)
                {
                    this.ForDate = DateTime.Parse(SRTools.Parse.parse2Date(Path.GetFileNameWithoutExtension(FileName)).ToString());
                }
                else
                {
                    // Automatic names are read as 10 characters starting at index 5, so a name
                    // shorter than 15 characters throws ArgumentOutOfRangeException.
                    this.ForDate = DateTime.Parse(SRTools.Parse.parse2Date(Path.GetFileNameWithoutExtension(FileName.Substring(5, 10))).ToString());
                }

            }
        }

        private void Checked(object sender, RoutedEventArgs e)
        {
            GetFileLists();
            // The sender's Name decides the filter; every check rebuilds SaveFiles from disk
            // first.
            if ((sender as RadioButton).Name == "Auto")
            {
                lvSaves.ItemsSource = SaveFiles.Where(s => s.IsManual == false);
            }
            else if ((sender as RadioButton).Name == "Manual")
            {
                lvSaves.ItemsSource = SaveFiles.Where(s => s.IsManual == true);
            }
        }

        private void GetFileLists()
        {
            SaveFiles = new List<SaveFile>();
            // Relative folder names resolve against the current working directory, and a missing
            // folder makes Directory.GetFiles throw DirectoryNotFoundException.
            foreach (var path in Directory.GetFiles("ManualSaves"))
            {
                SaveFiles.Add(new SaveFile(path));
            }
            foreach (var path in Directory.GetFiles("AutoSaves"))
            {
                SaveFiles.Add(new SaveFile(path));
            }
        }

        private void LoadSession()
        {
            if (lvSaves.SelectedValue != null)
            {
                SRTools.ObjectSerializer<DataModel> ser = new SRTools.ObjectSerializer<DataModel>();
                // The string form of the selected value is passed as the file to deserialize.
                var dataModel = ser.GetSerializedObject(lvSaves.SelectedValue.ToString());
                MainWindow.MainPanel.Children.Clear();
                MainWindow.MainPanel.Children.Add(new Planning(dataModel));
                somethingWasChosen = true;
                this.Close();
            }
        }

        private void lvSaves_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LoadSession();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // When Startup was opened from a Planning screen, the panel still holds that screen,
            // so closing without a choice keeps the main window open.
            if (somethingWasChosen == false && MainWindow.MainPanel.Children.Count == 0)
            {
                MainWindow.Close();
            }
        }
    }
}
