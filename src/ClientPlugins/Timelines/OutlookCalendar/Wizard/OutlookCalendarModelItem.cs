/*
 * Holds one row of the calendar-selection wizard: a calendar folder plus whether the user ticked
 * it. Each setter raises PropertyChanged only when the value actually changes, so bound views are
 * not refreshed needlessly.
 */
using System.ComponentModel;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        private OutlookCalendarFolder _outlookCalendarFolder;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                {
                    return;
                }
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get => _outlookCalendarFolder;
            set
            {
                // This compares by reference, so assigning a different but equal folder object
                // still raises a notification.
                if (ReferenceEquals(_outlookCalendarFolder, value))
                {
                    return;
                }
                _outlookCalendarFolder = value;
                OnPropertyChanged("OutlookCalendarFolder");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starting with an empty delegate means OnPropertyChanged can invoke the event without a
        /// null check, even with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate
        {
        };
    }
}
