using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using BellaDex.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using Newtonsoft.Json;

namespace BellaDex.ViewModel
{
    /// <summary>
    /// Shared by the code editors: the completion lists of the current language (classes and their
    /// members, read from the language's JSON file beside the program), the variables the text
    /// declares of those classes, and the renaming of the project's current file.
    /// </summary>
    public class CodeEditorViewModel : ObservableObject
    {
        private Dictionary<string, List<string>> classesAndMethods = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, string> variableClasses = new Dictionary<string, string>();
        private string newFileName = string.Empty;

        /// <summary>
        /// The project whose files the editor shows.
        /// </summary>
        public ProjectModel? CurrentProject { get; set; }

        /// <summary>
        /// The name the current file is to get, as typed by the user.
        /// </summary>
        public string NewFileName
        {
            get => newFileName;
            set => SetProperty(ref newFileName, value);
        }

        /// <summary>
        /// Renames the project's current file, on disk too when it is saved there, unless the
        /// project holds a file of that name already.
        /// </summary>
        public void OnChangeFileName()
        {
            FileModel? file = CurrentProject?.CurrentFile;
            if (file == null || string.IsNullOrWhiteSpace(NewFileName) || file.Name == NewFileName
                || CurrentProject!.ProjectFiles.Any(f => f.Name == NewFileName))
            {
                return;
            }

            string oldPath = Path.Combine(file.Directory ?? string.Empty, file.Name);
            string newPath = Path.Combine(file.Directory ?? string.Empty, NewFileName);
            if (File.Exists(oldPath))
            {
                File.Move(oldPath, newPath);
            }

            file.Name = NewFileName;
            CurrentProject.IsModified = true;
        }

        /// <summary>
        /// Reads the completion lists of a language: a JSON object from class names to the names
        /// of their members, in the "BellaDex" folder beside the program. A missing file leaves
        /// no completion.
        /// </summary>
        public void LoadClassesAndMethods(string fileName)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "BellaDex", fileName);
            classesAndMethods = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(File.ReadAllText(path)) ?? new Dictionary<string, List<string>>()
                : new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Finds the variables the text declares of a known class ("Class name" followed by "=",
        /// ";", "," or ")").
        /// </summary>
        public void LoadClassVariablesNames(TextEditor textEditor)
        {
            variableClasses.Clear();
            foreach (string className in classesAndMethods.Keys)
            {
                foreach (Match match in Regex.Matches(textEditor.Text, $@"\b{Regex.Escape(className)}\s+(\w+)\s*[=;,)]"))
                {
                    variableClasses[match.Groups[1].Value] = className;
                }
            }
        }

        /// <summary>
        /// The name just before the dot typed last, e.g. "axis" for "axis.".
        /// </summary>
        public string RootElement(TextEditor textEditor)
        {
            int end = textEditor.TextArea.Caret.Offset - 1;
            string text = textEditor.Text;
            if (end > text.Length || end < 0)
            {
                return string.Empty;
            }

            int start = end;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
            {
                start--;
            }

            return text.Substring(start, end - start);
        }

        /// <summary>
        /// Opens the completion window with the members of the class that rootElement names, or
        /// of the class of the variable it names; nothing opens for anything else.
        /// </summary>
        public void ShowCompetionWindowWithData(TextEditor textEditor, string rootElement)
        {
            string className = variableClasses.TryGetValue(rootElement, out string? declaredClass) ? declaredClass : rootElement;
            if (!classesAndMethods.TryGetValue(className, out List<string>? members) || members.Count == 0)
            {
                return;
            }

            CompletionWindow completionWindow = new CompletionWindow(textEditor.TextArea);
            foreach (string member in members)
            {
                completionWindow.CompletionList.CompletionData.Add(new CompletionData(member));
            }
            completionWindow.Show();
        }

        /// <summary>
        /// A member name offered for completion.
        /// </summary>
        private sealed class CompletionData : ICompletionData
        {
            public CompletionData(string text)
            {
                Text = text;
            }

            public ImageSource? Image => null;

            public string Text { get; }

            public object Content => Text;

            public object Description => Text;

            public double Priority => 0;

            public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
            {
                textArea.Document.Replace(completionSegment, Text);
            }
        }
    }
}
