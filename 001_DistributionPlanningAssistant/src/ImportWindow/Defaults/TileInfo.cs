/*
 * Holds the bindable state of one import tile. Only IsFromSource, NoRecords, LoadDate and Text
 * raise PropertyChanged, so refreshing the count or date after a load updates the view. Configs,
 * TableName, IsEditable and TileDbSet are plain properties whose later changes bound controls are
 * not told about.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;

namespace ImportWindow
{
    public class TileInfo : INotifyPropertyChanged
    {
        bool _IsFromSource;
        int _NoRecords;
        DateTime? _LoadDate;
        string _Text;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsFromSource
        {
            get { return _IsFromSource; }
            set
            {
                _IsFromSource = value;
                NotifyPropertyChanged("IsFromSource");
            }
        }

        /// <summary>
        /// Null for tables that matched no source config.
        /// </summary>
        public List<ETL.SourceInfo> Configs { get; set; }

        public string TableName { get; set; }

        /// <summary>
        /// Derived from IsEditable and raises no notification of its own.
        /// </summary>
        public bool NotIsEditable
        {
            get { return !IsEditable; }
        }

        public bool IsEditable { get; set; }

        public DbSet TileDbSet { get; set; }

        public int NoRecords
        {
            get { return _NoRecords; }
            set
            {
                _NoRecords = value;
                NotifyPropertyChanged("NoRecords");
            }
        }

        public DateTime? LoadDate
        {
            get { return _LoadDate; }
            set
            {
                _LoadDate = value;
                NotifyPropertyChanged("LoadDate");
            }
        }

        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
                NotifyPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Each setter passes its name explicitly, so the CallerMemberName default is not relied
        /// on.
        /// </summary>
        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
