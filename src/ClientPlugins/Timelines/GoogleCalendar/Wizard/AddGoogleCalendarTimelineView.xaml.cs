/*
 * Code-behind for a view control whose constructor only loads its markup through
 * InitializeComponent.
 */
namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
  using Finkit.ManicTime.Client.Main.Views;
  using System.Windows;
  using System.Windows.Controls;

  public partial class AddGoogleCalendarTimelineView : ViewControl
    {
      public AddGoogleCalendarTimelineView()
      {
        InitializeComponent();
      }
    }
}
