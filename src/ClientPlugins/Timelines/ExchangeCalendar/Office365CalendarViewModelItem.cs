using System.ComponentModel;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarViewModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public string Id { get; set; }

        public string Name { get; set; }

        public System.Windows.Media.Color CalendarColor { get; set; }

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

    /// <summary>
    /// The colour shown for a calendar that has none of its own.
    /// </summary>
    public static class Office365DefaultCalendarColor
    {
        /// <summary>
        /// The constant exceeds int.MaxValue, so unchecked keeps its bits as a negative int.
        /// </summary>
        public static int Get() => unchecked((int)0xFF0078D4);
    }
}
