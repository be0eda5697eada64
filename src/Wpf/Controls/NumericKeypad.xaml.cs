/*
 * Lays out a digit keypad whose buttons run commands supplied by the parent control. Each command
 * is a dependency property, and its change callback copies the new value into the matching
 * view-model property. The digit buttons bind in XAML to ViewModel.EnterNumberCommand, with the
 * digit as the parameter. Backspace and clear are bound in code each time the control is
 * activated, so the view model is the single place the buttons read commands from.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LazyCache;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Serilog;
using Splat;

namespace Plugin.App.Wpf.Controls;

public partial class NumericKeypad : IViewFor<NumericKeypadViewModel>
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel), typeof(NumericKeypadViewModel), typeof(NumericKeypad));
    
    public static readonly DependencyProperty EnterNumberCommandProperty = DependencyProperty.Register(
        nameof(EnterNumberCommand), typeof(ReactiveCommand<string, Unit>), typeof(NumericKeypad), new PropertyMetadata(OnEnterNumberCommandChanged));

    public static readonly DependencyProperty BackspaceCommandProperty = DependencyProperty.Register(
        nameof(BackspaceCommand), typeof(ReactiveCommand<Unit, Unit>), typeof(NumericKeypad), new PropertyMetadata(OnBackspaceCommandChanged));

    public static readonly DependencyProperty ClearCommandProperty = DependencyProperty.Register(
        nameof(ClearCommand), typeof(ReactiveCommand<Unit, Unit>), typeof(NumericKeypad), new PropertyMetadata(OnClearCommandChanged));
    
    public NumericKeypad()
    {
        InitializeComponent();
        // The view model is created before any parent binding can set a command property, so the
        // null checks in the change callbacks find it and the command is not dropped.
        ViewModel = new NumericKeypadViewModel(this);
        this.WhenActivated(disposable =>
        {
            // Control is this UserControl's x:Name. Each binding is disposed with the activation
            // scope and made again on the next activation.
            Control.BindCommand(
                    ViewModel,
                    x => x.ClearCommand,
                    x => x.Button_clear)
                .DisposeWith(disposable);
            
            Control.BindCommand(
                    ViewModel,
                    x => x.BackspaceCommand,
                    x => x.Button_backspace)
                .DisposeWith(disposable);
        });
        // The theme is applied only when a ResourceService is registered with Splat; otherwise the
        // control keeps its default resources.
        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public ReactiveCommand<string, Unit> EnterNumberCommand
    {
        get => (ReactiveCommand<string, Unit>)GetValue(EnterNumberCommandProperty);
        set => SetValue(EnterNumberCommandProperty, value);
    }
    public ReactiveCommand<Unit, Unit> BackspaceCommand
    {
        get => (ReactiveCommand<Unit, Unit>)GetValue(BackspaceCommandProperty);
        set => SetValue(BackspaceCommandProperty, value);
    }
    public ReactiveCommand<Unit, Unit> ClearCommand
    {
        get => (ReactiveCommand<Unit, Unit>)GetValue(ClearCommandProperty);
        set => SetValue(ClearCommandProperty, value);
    }

    /// <summary>
    /// Stored as a dependency property so the XAML bindings through ElementName=Control can resolve
    /// ViewModel.EnterNumberCommand.
    /// </summary>
    public NumericKeypadViewModel? ViewModel
    {
        get => (NumericKeypadViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    /// <summary>
    /// This is the untyped access ReactiveUI uses. Setting a value of another type throws
    /// InvalidCastException.
    /// </summary>
    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (NumericKeypadViewModel?)value;
    }
    
    
    /// <summary>
    /// Runs only when the property value actually changes. A null new value clears the view-model
    /// command, which leaves the digit buttons with no command to run.
    /// </summary>
    private static void OnEnterNumberCommandChanged(
        DependencyObject sender,
        DependencyPropertyChangedEventArgs e)
    {
        if (((NumericKeypad)sender)?.ViewModel is { } viewModel)
        {
            viewModel.EnterNumberCommand = (ReactiveCommand<string, Unit>)e.NewValue;
        }
    }

    /// <summary>
    /// Like the digit callback, this copies the new value straight into the view model, null
    /// included.
    /// </summary>
    private static void OnBackspaceCommandChanged(
        DependencyObject sender,
        DependencyPropertyChangedEventArgs e)
    {
        if (((NumericKeypad)sender)?.ViewModel is { } viewModel)
        {
            viewModel.BackspaceCommand = (ReactiveCommand<Unit, Unit>)e.NewValue;
        }
    }

    /// <summary>
    /// The Button_clear binding made in the constructor follows this property.
    /// </summary>
    private static void OnClearCommandChanged(
        DependencyObject sender,
        DependencyPropertyChangedEventArgs e)
    {
        if (((NumericKeypad)sender)?.ViewModel is { } viewModel)
        {
            viewModel.ClearCommand = (ReactiveCommand<Unit, Unit>)e.NewValue;
        }
    }
}
