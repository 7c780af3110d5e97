/*
 * An AvalonEdit editor whose document, language and line markers come in through dependency
 * properties, and which keeps brace foldings, marker highlights and hover tooltips in step with
 * the text. Setting the document is the central step: it swaps the folding manager, builds a
 * marker service for the new document, computes foldings at once and hooks the document's change
 * events. Typing recomputes foldings before and after each input, and a typed "." asks the
 * resolved CodeEditorViewModel for completion data. Setting the language loads a language-specific
 * JSON file into that view model, or removes folding for None.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Search;
using Microsoft.Extensions.DependencyInjection;
using BellaDex.Enums;
using BellaDex.Extensions.SharpDevelop;
using BellaDex.Folding;
using BellaDex.ViewModel;
using lanbenia.wpfbase.ioc;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BellaDex.Models
{
    public class MyTextEditor : TextEditor
    {
        private FoldingManager? foldingManager;
        private readonly BraceFoldingStrategy foldingStrategy;

        public static readonly DependencyProperty SetTextDocumentProperty =
            DependencyProperty.Register("SetTextDocument", typeof(TextDocument), typeof(MyTextEditor), new UIPropertyMetadata(null, OnSetTextDocumentChanged));

        public static readonly DependencyProperty SetTextEditorLanguageProperty =
            DependencyProperty.Register("ProgramingLanguage", typeof(Languages), typeof(MyTextEditor), new UIPropertyMetadata(Languages.None, OnSetTextEditorLanguageChanged));

        public static readonly DependencyProperty SetTextMarkersProperty =
            DependencyProperty.Register("TextMarkers", typeof(ObservableCollection<TextMarker>), typeof(MyTextEditor), new UIPropertyMetadata(null, OnSetTextMarkersChanged));

        private readonly TextEditor textEditor;
        private readonly ToolTip toolTip = new ToolTip();
        private readonly CompletionWindow? completionWindow;
        private Languages language;
        private ObservableCollection<TextMarker> textMarkers = new ObservableCollection<TextMarker>();
        private TextMarkerService? textMarkerService;
        private readonly CodeEditorViewModel _codeEditorViewModel;

        public MyTextEditor()
        {
            // All handlers and calls below go through this alias of the control itself.
            textEditor = this;
            _ = SearchPanel.Install(TextArea);
            foldingManager = FoldingManager.Install(TextArea);
            foldingStrategy = new BraceFoldingStrategy();
            // Each handler is removed before it is added, so it is attached at most once;
            // delegates built from the same method and target compare equal, which lets -= find an
            // earlier one.
            textEditor.MouseHover -= new MouseEventHandler(MouseHover);
            textEditor.MouseHover += new MouseEventHandler(MouseHover);
            textEditor.MouseHoverStopped -= new MouseEventHandler(MouseHoverStopped);
            textEditor.MouseHoverStopped += new MouseEventHandler(MouseHoverStopped);
            textEditor.TextArea.TextEntered -= new TextCompositionEventHandler(TextEntered);
            textEditor.TextArea.TextEntered += new TextCompositionEventHandler(TextEntered);
            textEditor.TextArea.TextEntering -= new TextCompositionEventHandler(TextEntering);
            textEditor.TextArea.TextEntering += new TextCompositionEventHandler(TextEntering);
            // Resolved from the application's service provider, so that provider must exist before
            // any editor is constructed; GetRequiredService throws if the view model is not
            // registered.
            _codeEditorViewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<CodeEditorViewModel>();            
        }

        public Languages ProgramingLanguage
        {
            get
            {
                object value = GetValue(SetTextEditorLanguageProperty);
                if (value == null)
                {
                    return Languages.None;
                }

                // The boxed value is unboxed as int and mapped by number: 1, 2 and 3 give C,
                // CSharp and NanoJ, and any other number, such as 0 or 7, gives None.
                switch ((int)value)
                {
                    case 1:
                        return Languages.C;
                    case 2:
                        return Languages.CSharp;
                    case 3:
                        return Languages.NanoJ;
                    case 0:
                        return Languages.None;
                    default:
                        return Languages.None;
                }
            }

            set
            {
                language = value;
                // The JSON file is loaded before SetValue, so the view model already holds the
                // language's classes when bound listeners see the change.
                switch (language)
                {
                    case Languages.C:
                        _codeEditorViewModel.LoadClassesAndMethods("C.json");
                        break;
                    case Languages.CSharp:
                        _codeEditorViewModel.LoadClassesAndMethods("CSharp.json");
                        break;
                    case Languages.NanoJ:
                        _codeEditorViewModel.LoadClassesAndMethods("NanoJ.json");
                        break;
                    case Languages.None:
                        UninstallFoldingManager();
                        break;
                }

                // When the value differs, SetValue raises OnSetTextEditorLanguageChanged, which
                // calls this setter again; the second SetValue stores an equal value and raises
                // nothing, so the loop stops. Through this setter the JSON file is therefore
                // loaded twice.
                SetValue(SetTextEditorLanguageProperty, value);
            }
        }

        public ObservableCollection<TextMarker> TextMarkers
        {
            // This plain property is separate from the registered TextMarkers dependency property;
            // bound values reach it through OnSetTextMarkersChanged.
            get => textMarkers;
            set => textMarkers = value;
        }

        public TextDocument SetTextDocument
        {
            get
            {
                // Each read with a language other than None installs a new folding manager and
                // stores it in the field.
                if (ProgramingLanguage != Languages.None)
                {
                    foldingManager = FoldingManager.Install(TextArea);
                }

                return GetValue(SetTextDocumentProperty) as TextDocument;
            }

            set => SetValue(SetTextDocumentProperty, value);
        }

        /// <summary>
        /// d is always a MyTextEditor because the property is registered for that type. The markers
        /// are pushed into textMarkerService once a document has been set.
        /// </summary>
        private static void OnSetTextMarkersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MyTextEditor).TextMarkers = (ObservableCollection<TextMarker>)e.NewValue;
            (d as MyTextEditor).UpdateMarkedText();
        }

        /// <summary>
        /// Forwards binding changes to the CLR setter so the per-language loading runs for them
        /// too.
        /// </summary>
        private static void OnSetTextEditorLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MyTextEditor).ProgramingLanguage = (Languages)e.NewValue;
        }

        private static void OnSetTextDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var myCtrl = d as MyTextEditor;
            // The old manager is removed while the old document is still attached, before the new
            // document replaces it.
            myCtrl.UninstallFoldingManager();
            myCtrl.Document = (TextDocument)e.NewValue;
            if (myCtrl.ProgramingLanguage != Languages.None)
            {
                myCtrl.InstallFoldingManager();
            }

            // The marker service is built for the new document before foldings are updated,
            // because UpdateFoldingStrategy pushes the markers into that service.
            myCtrl.InitializeTextMarkerService();
            // Computes foldings immediately; otherwise none would show until the first edit.
            myCtrl.UpdateFoldingStrategy(new object(), new EventArgs());
            // Handlers are moved to the new document here, with -= first so a document set twice
            // keeps one subscription per handler.
            myCtrl.Document.TextChanged -= new EventHandler(myCtrl.UpdateFoldingStrategy);
            myCtrl.Document.TextChanged += new EventHandler(myCtrl.UpdateFoldingStrategy);
            myCtrl.Document.Changed -= new EventHandler<DocumentChangeEventArgs>(myCtrl.OnUpdateMarkedText);
            myCtrl.Document.Changed += new EventHandler<DocumentChangeEventArgs>(myCtrl.OnUpdateMarkedText);
        }

        private void UninstallFoldingManager()
        {
            // The null check and the reset to null let this run repeatedly without uninstalling
            // twice.
            if (foldingManager != null)
            {
                FoldingManager.Uninstall(foldingManager);
                foldingManager = null;
            }
        }

        private void InstallFoldingManager()
        {
            foldingManager = FoldingManager.Install(TextArea);
        }

        private void UpdateMarkedText()
        {
            // Markers set before any document exists are kept and only added once a service is
            // created.
            if (textMarkerService == null) return;
            foreach (TextMarker marker in TextMarkers)
            {
                // Each call adds every marker in TextMarkers to the service again.
                marker.Service = textMarkerService;
                textMarkerService.AddMarker(marker);
            }
        }

        private void OnUpdateMarkedText(object sender, EventArgs e)
        {
            TextArea textArea = textEditor.TextArea;
            if (TextMarkers.Any((TextMarker m) => m.Line == textArea.Caret.Line))
            {
                foreach (ITextMarker textMarker in textMarkerService.TextMarkers)
                {
                    if (textMarker.Line == textArea.Caret.Line)
                    {
                        TextMarkers.Remove((TextMarker)textMarker);
                        textMarkerService.Remove(textMarker);
                    }
                }
            }
        }

        private void UpdateFoldingStrategy(object? sender, EventArgs e)
        {
            UpdateMarkedText();
            // The manager is installed lazily, so after the None language has removed it, the next
            // update puts it back.
            if (foldingManager == null)
            {
                InstallFoldingManager();
            }

            if (foldingStrategy != null && foldingManager != null)
            {
                // Foldings are recomputed from the whole document on each call.
                foldingStrategy.UpdateFoldings(foldingManager, textEditor.Document);
            }
        }

        private void TextEntering(object sender, TextCompositionEventArgs e)
        {
            UpdateFoldingStrategy(sender, e);
            // Runs before the character is inserted: typing a non-letter, non-digit while a
            // completion window is present commits the selected item first.
            if (e.Text.Length > 0 && completionWindow != null && !char.IsLetterOrDigit(e.Text[0]))
            {
                completionWindow.CompletionList.RequestInsertion(e);
            }
        }

        private void TextEntered(object sender, TextCompositionEventArgs e)
        {
            UpdateFoldingStrategy(sender, e);
            // Runs after insertion, so the "." is already in the document when variable names are
            // gathered and the completion window is filled from RootElement.
            if (e.Text == ".")
            {
                _codeEditorViewModel.LoadClassVariablesNames(textEditor);
                _codeEditorViewModel.ShowCompetionWindowWithData(textEditor, _codeEditorViewModel.RootElement(textEditor));
            }
        }

        private void MouseHover(object sender, MouseEventArgs e)
        {
            TextViewPosition? positionFromPoint = textEditor.GetPositionFromPoint(e.GetPosition(textEditor));
            // Cleared on every hover so text from the previous line does not remain.
            toolTip.Content = "";
            if (positionFromPoint.HasValue)
            {
                toolTip.PlacementTarget = this;
                foreach (TextMarker textMarker in TextMarkers)
                {
                    if (textMarker.Line == positionFromPoint.Value.Line)
                    {
                        toolTip.Content = toolTip.Content?.ToString() + textMarker.ToolTip + " ";
                        toolTip.IsOpen = true;
                    }
                }
            }
        }

        private void MouseHoverStopped(object? sender, MouseEventArgs e)
        {
            toolTip.IsOpen = false;
            // Marks the event as handled after closing the tooltip.
            e.Handled = true;
        }

        private void InitializeTextMarkerService()
        {
            if (textMarkerService != null)
            {
                // The old service is detached from the view's renderers and transformers so its
                // highlights are not drawn beside the new ones.
                textEditor.TextArea.TextView.BackgroundRenderers.Remove(textMarkerService);
                textEditor.TextArea.TextView.LineTransformers.Remove(textMarkerService);
            }

            TextMarkerService newMarkerService = new TextMarkerService(textEditor.Document);
            textEditor.TextArea.TextView.BackgroundRenderers.Add(newMarkerService);
            // One object serves both roles: background renderer for marker backgrounds and line
            // transformer for marker text styling.
            textEditor.TextArea.TextView.LineTransformers.Add(newMarkerService);
            IServiceContainer serviceContainer = (IServiceContainer)textEditor.Document.ServiceProvider.GetService(typeof(IServiceContainer));
            if (serviceContainer != null)
            {
                try
                {
                    // AddService throws if ITextMarkerService is already registered in the
                    // document's container; the error is only logged, and the field is still
                    // updated below.
                    serviceContainer.AddService(typeof(ITextMarkerService), newMarkerService);
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
            }

            textMarkerService = newMarkerService;
        }
    }
}
