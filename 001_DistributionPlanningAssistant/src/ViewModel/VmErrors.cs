/*
 * Keeps one shared list of logged errors. On first use it deletes database errors older than ten
 * days relative to now, loads the rest, and exposes them as Errors, which SetPlanForDate narrows
 * to one session date. SaveError adds unseen errors to memory and to a pending list, which is
 * written to the database only when the finalizer runs.
 */
using DistributionPlanningAssistant.DWH;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace DistributionPlanningAssistant.ViewModel
{
    public class VmErrors : INotifyPropertyChanged
    {
        /// <summary>
        /// Created by GetInstance on its first call and returned on every later call.
        /// </summary>
        private static VmErrors _Instance;
        public ObservableCollection<Errors> Errors { get; private set; }

        private List<Errors> _ErrorsInDb;
        /// <summary>
        /// Errors added in this run, kept apart so the finalizer inserts only these.
        /// </summary>
        private List<Errors> _NewErrors;

        private DateTime _PlanForDate;

        public event PropertyChangedEventHandler PropertyChanged;

        private VmErrors()
        {
            _NewErrors = new List<Errors>();
            using (LocalDB db = new LocalDB())
            {
                DateTime minDate = DateTime.Now.AddDays(-10);
                var errToRemove = db.Errors.Where(e => e.SessionDate < minDate).ToList();
                db.Errors.RemoveRange(errToRemove);
                db.SaveChanges();
                _ErrorsInDb = db.Errors.ToList();
            }
            this.Errors = new ObservableCollection<Errors>(_ErrorsInDb);
        }

        public static VmErrors GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new VmErrors();
            }
            return _Instance;
        }
        public void SetPlanForDate(DateTime planForDate)
        {
            _PlanForDate = planForDate;
            // Filters all loaded errors by exact equality with the given date, so a match needs
            // the same SessionDate including any time part.
            Errors = new ObservableCollection<Errors>(_ErrorsInDb.Where(e => e.SessionDate.Equals(planForDate)).ToList());
            NotifyPropertyChanged(nameof(Errors));
        }

        public void SaveError(Errors error)
        {
            // An error whose hash code equals that of one already loaded or saved is ignored.
            // Otherwise it goes to the pending list, the loaded list and the visible collection,
            // whatever the current date filter is.
            if (_ErrorsInDb.Where(e => e.GetHashCode() == error.GetHashCode()).ToList().Count == 0)
            {
                _NewErrors.Add(error);
                _ErrorsInDb.Add(error);
                Errors.Add(error);
                NotifyPropertyChanged(nameof(Errors));
            }
        }

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        ~VmErrors()
        {
            // Any exception from the database save is caught and discarded.
            try
            {
                using (LocalDB db = new LocalDB())
                {
                    db.Errors.AddRange(_NewErrors);
                    db.SaveChanges();
                }
            }
            catch (Exception)
            { }
        }
    }
}
