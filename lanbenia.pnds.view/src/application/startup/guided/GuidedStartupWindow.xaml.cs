/*
 * A modeless dialog window for the guided start-up, whose closing is gated by view-model messages.
 * The constructor fits the window to the work area, centres it, and listens for
 * OpenGuidedStartupWindowMessage. A close attempt made before the view model has reported the
 * start-up closed is cancelled and turned into a GuidedStartupCancelRequestedMessage. The explicit
 * IModelessDialog and IBaseDialog members forward to the Window's own members.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.viewmodel.application.startup.guided;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.wpfbase.constants;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.startup.guided
{
    public partial class GuidedStartupWindow : InjectedDialogWindow, IModelessDialog
    {
        public GuidedStartupWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the XAML-declared sizes are in place; a declared
            // width of 1200 on a 1024-wide work area with MinWidth 800 gives 1024, and on a
            // 600-wide area gives 800, so the minimum wins even if the window overflows the
            // screen.
            Width = FitToWorkArea(Width, SystemParameters.WorkArea.Width, MinWidth);
            Height = FitToWorkArea(Height, SystemParameters.WorkArea.Height, MinHeight);
            DialogPlacement.CenterOnMainWindowOrScreen(this);
            // The title-bar close asks like the Cancel button; the window closes once the view
            // model has closed the guided start-up (which frees the main window).
            WeakReferenceMessenger.Default.Register<GuidedStartupWindow, OpenGuidedStartupWindowMessage>(this, (window, message) => window._closedByViewModel |= !message.IsOpened);
            // The handler only lets the close through once the flag is set; until then every close
            // attempt is cancelled.
            Closing += (_, e) =>
            {
                if (!_closedByViewModel)
                {
                    e.Cancel = true;
                    // Posted with BeginInvoke, so the message is sent after the Closing handler
                    // has returned.
                    Dispatcher.BeginInvoke(() => WeakReferenceMessenger.Default.Send(new GuidedStartupCancelRequestedMessage()));
                }
            };
        }

        /// <summary>
        /// Once any message with IsOpened false has set this flag, it is never cleared, because the
        /// handler combines it with |=.
        /// </summary>
        private bool _closedByViewModel;

        /// <summary>
        /// Clamps the declared size to the available work area, but never below the minimum size.
        /// </summary>
        public static double FitToWorkArea(double declaredSize, double workAreaSize, double minimumSize) =>
            Math.Max(minimumSize, Math.Min(declaredSize, workAreaSize));

        event System.ComponentModel.CancelEventHandler IModelessDialog.Closing
        {
            add => Closing += value;
            remove => Closing -= value;
        }

        void IModelessDialog.Show() => Show();

        object IBaseDialog.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        bool? IBaseDialog.DialogResult
        {
            get => DialogResult;
            set => DialogResult = value;
        }

        Window IBaseDialog.Owner
        {
            get => Owner;
            set => Owner = value;
        }

        void IBaseDialog.Close() => Close();
    }
}
