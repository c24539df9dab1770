// Stands in for the host's wizard and view types that the add-timeline pages use.
using System.ComponentModel;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Views
{
    public class TimelineEditorWizardState
    {
        public Timeline? EditedTimeline { get; set; }

        public List<Timeline> AddedTimelines { get; } = new();

        public List<Timeline> UpdatedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }

    public abstract class WizardModel<TState> : INotifyPropertyChanged where TState : new()
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public event Action<MessageButtons>? CloseRequested;

        public string? Name { get; set; }

        public string? HelpTopic { get; set; }

        public TState State { get; set; } = new();

        public Window? WindowHost { get; set; }

        public bool IsRefreshing { get; set; }

        public bool ShowCancelButton { get; set; }

        public virtual bool IsLastPage => false;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState>? GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public class ViewControl : System.Windows.Controls.UserControl
    {
    }

    public static class ViewHelper
    {
        public static void ShowMessage(Window? owner, string message, string title, MessageButtons buttons) =>
            MessageBox.Show(owner!, message, title, buttons == MessageButtons.Ok ? MessageBoxButton.OK : MessageBoxButton.OKCancel);

        public static void ShowError(Window? owner, Exception? error)
        {
            if (error != null)
                MessageBox.Show(owner!, error.Message);
        }
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand(Action execute) : System.Windows.Input.ICommand
    {
        private bool _canExecute = true;

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute
        {
            get => _canExecute;
            set
            {
                _canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool System.Windows.Input.ICommand.CanExecute(object? parameter) => _canExecute;

        public void Execute(object? parameter) => execute();
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    public class Translation
    {
        public static Translation Current { get; } = new();

        /// <summary>
        /// The host's translations are not part of the stand-in: a key translates to itself.
        /// </summary>
        public string this[string key] => key;
    }
}

namespace Finkit.ManicTime.Shared.Text
{
    public static class Language
    {
        public static string Wizard_LoginPrompt => "Wizard_LoginPrompt";
    }
}
