namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
  using Finkit.ManicTime.Client.Main.Views;

  public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {
      public AddExchangeCalendarSourceTimelineView()
      {
        // Loads the page's XAML; the view has no other setup.
        InitializeComponent();
      }
    }
}
