/*
 * Holds the keypad's three commands as reactive properties that the hosting NumericKeypad fills
 * from its own dependency properties. The digit, backspace and clear buttons bind to them. It
 * creates no commands itself.
 */
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Wpf.Controls
{
    public class NumericKeypadViewModel : ReactiveObject
    {
        private readonly CompositeDisposable _disposables;
        private readonly NumericKeypad _view;
        
        public NumericKeypadViewModel(NumericKeypad view)
        {
            _view = view;
            _disposables = new CompositeDisposable();
        }
        public string UrlPathSegment => nameof(NumericKeypadViewModel);

        /// <summary>
        /// Stays null until the keypad's EnterNumberCommand dependency property is set. Each digit
        /// button passes its digit as the string parameter.
        /// </summary>
        [Reactive] public ReactiveCommand<string, Unit> EnterNumberCommand { get; set; }
        [Reactive] public ReactiveCommand<Unit, Unit> BackspaceCommand { get; set; }
        [Reactive] public ReactiveCommand<Unit, Unit> ClearCommand { get; set; }
    }
}
