/*
 * Code-behind for a WPF code-editor control. It resolves its CodeEditorViewModel from the
 * application's service container when it is constructed. It strips the overflow area from its
 * toolbar when the toolbar loads. It passes a typed file name to that view model, either when the
 * text box loses focus or when Return or Tab is pressed.
 */
using Microsoft.Extensions.DependencyInjection;
using BellaDex.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BellaDex
{
    /// <summary>
    /// Interaktionslogik für UCCodeEditor.xaml
    /// </summary>
    public partial class UCCodeEditor
    {
        private readonly CodeEditorViewModel _codeEditorViewModel;
        public UCCodeEditor()
        {
            InitializeComponent();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // GetRequiredService throws if CodeEditorViewModel is not registered, so construction
            // fails rather than leaving the field null.
            _codeEditorViewModel = lanbenia.wpfbase.ioc.IocHandler.Instance.ServiceProvider.GetRequiredService<CodeEditorViewModel>();
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;
            // FindName returns null when the template lacks the named part, so the pattern match
            // simply skips it.
            if (toolBar.Template.FindName("OverflowGrid", toolBar) is FrameworkElement overflowGrid)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
            if (toolBar.Template.FindName("MainPanelBorder", toolBar) is FrameworkElement mainPanelBorder)
            {
                mainPanelBorder.Margin = new Thickness();
            }
        }
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox theTextBox = sender as TextBox;
                // Empty text is ignored, so clearing the box keeps the previous file name.
                if (!string.IsNullOrEmpty(theTextBox.Text))
                {
                    _codeEditorViewModel.NewFileName = theTextBox.Text;
                    _codeEditorViewModel.OnChangeFileName();
                }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox)
            {
                // Only Return and Tab commit the name; every other key leaves the view model
                // untouched.
                if (e.Key == Key.Return || e.Key == Key.Tab)
                {
                    TextBox theTextBox = sender as TextBox;
                    if (!string.IsNullOrEmpty(theTextBox.Text))
                    {
                        _codeEditorViewModel.NewFileName = theTextBox.Text;
                        _codeEditorViewModel.OnChangeFileName();
                    }
                }
            }
        }
    }
}
