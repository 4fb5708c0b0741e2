/*
 * UI services used without touching a window directly: file choosers returning a path or null,
 * message dialogs, UI-thread dispatch, closing, language and culture.
 */
using System;

namespace DordeRo.DialogProvider;

public interface IDialogProvider
{
    string? ShowFileOpenDialog(string filter, string title = "Open File");
    string? ShowFileSaveDialog(string filter, string title = "Save File", string? defaultFileName = null);
    void ShowErrorDialog(string message);
    bool ShowQuestionDialog(string message);
    void RunOnUiThread(Action action, bool block = false);
    void RequestClose();
    void SetLanguage(string languageCode);
    IFormatProvider GetFormatProvider();
}
