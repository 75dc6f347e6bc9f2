/*
 * Shared bindable state for a response-curve parameter: input focus, hover, and two curve brushes,
 * each raising change notification through SetProperty. Hover state can be set directly or through
 * MouseOverCommand. Its nullable argument lets a view pass a bool? straight through, and a null
 * argument leaves IsMouseOver as it was.
 */
namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{

    using Prism.Commands;
    using Prism.Mvvm;
    using System.Windows.Input;
    using System.Windows.Media;

    public abstract class ResponseCurveParamViewModelBase : BindableBase
    {
        #region Fields

        private bool _hasInputFocus;
        private Brush _curveColor;
        private bool _isMouseOver;
        private readonly DelegateCommand<bool?> _mouseOverCommand;
        private Brush _curveColourHighOpacity;

        #endregion

        #region dependency

        /// <summary>
        /// Derived classes decide how visibility is stored and notified.
        /// </summary>
        public abstract bool IsVisible { get; set; }

        #endregion dependency

        protected ResponseCurveParamViewModelBase()
        {
            // For example, executing with true sets IsMouseOver and raises PropertyChanged if it
            // was false, while executing with null does nothing.
            _mouseOverCommand = new DelegateCommand<bool?>(isOver =>
            {
                if (isOver.HasValue)
                    IsMouseOver = isOver.Value;
            });

        }

        #region Properties

        public ICommand BringCurveToForegroundCommand { get; }

        public ICommand MouseOverCommand { get { return _mouseOverCommand; } }

        public bool HasInputFocus
        {
            get { return _hasInputFocus; }
            set { SetProperty(ref _hasInputFocus, value); }
        }

        public bool IsMouseOver
        {
            get { return _isMouseOver; }
            set { SetProperty(ref _isMouseOver, value); }
        }

        public Brush CurveColor
        {
            get { return _curveColor; }
            set { SetProperty(ref _curveColor, value); }
        }

        public Brush CurveColorHighOpacity
        {
            get { return _curveColourHighOpacity; }
            set { SetProperty(ref _curveColourHighOpacity, value); }
        }

        #endregion
    }
}
