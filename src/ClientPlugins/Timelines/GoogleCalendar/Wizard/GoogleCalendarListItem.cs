using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class GoogleCalendarListItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public string Id { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public SolidColorBrush BackgroundColor { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // An equal value returns early, so no change event is raised.
                if (_isChecked == value) return;
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
