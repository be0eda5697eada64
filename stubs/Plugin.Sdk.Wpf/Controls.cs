// Stand-in of the maker's WPF SDK controls: plain WPF controls with the properties the plug-in's
// views bind; the maker's touch keyboards and styling are not rebuilt.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Controls
{
    /// <summary>A text input with its description above it.</summary>
    public class TouchInputWithDescription : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(TouchInputWithDescription),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            nameof(Description), typeof(string), typeof(TouchInputWithDescription));

        public static readonly DependencyProperty ViewManagerProperty = DependencyProperty.Register(
            nameof(ViewManager), typeof(IViewManager), typeof(TouchInputWithDescription));

        public TouchInputWithDescription()
        {
            var description = new TextBlock();
            description.SetBinding(TextBlock.TextProperty, new Binding(nameof(Description)) { Source = this });
            var input = new TextBox();
            input.SetBinding(TextBox.TextProperty, new Binding(nameof(Text))
                { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            Content = new StackPanel { Children = { description, input } };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        /// <summary>The front's view manager, for the front's own on-screen keyboard.</summary>
        public IViewManager ViewManager
        {
            get => (IViewManager)GetValue(ViewManagerProperty);
            set => SetValue(ViewManagerProperty, value);
        }
    }

    public enum StatusPanelState
    {
        Ready,
        Success,
        Warning,
        Error,
    }

    /// <summary>A status line coloured by its state.</summary>
    public class StatusPanel : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(StatusPanel), new PropertyMetadata(null, (d, e) => ((StatusPanel)d)._text.Text = (string)e.NewValue));

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            nameof(State), typeof(StatusPanelState), typeof(StatusPanel), new PropertyMetadata(StatusPanelState.Ready, (d, e) => ((StatusPanel)d).ShowState()));

        private readonly TextBlock _text = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public StatusPanel()
        {
            Content = _text;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public StatusPanelState State
        {
            get => (StatusPanelState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        private void ShowState() =>
            _text.Foreground = State switch
            {
                StatusPanelState.Success => Brushes.Green,
                StatusPanelState.Warning => Brushes.DarkOrange,
                StatusPanelState.Error => Brushes.Red,
                _ => Brushes.Black,
            };
    }
}
