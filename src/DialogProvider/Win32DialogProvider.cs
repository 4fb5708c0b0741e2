/*
 * Implements the dialog services on one WPF window. Message boxes go through the window's
 * Dispatcher.Invoke, so they can be called from other threads and block until answered. File
 * dialogs, and setting the language, run on the calling thread.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using Microsoft.Win32;

namespace DordeRo.DialogProvider;

public class Win32DialogProvider : IDialogProvider
{
    public Win32DialogProvider(Window window)
    {
        Window = window;
    }

    public Window Window { get; }

    public void ShowErrorDialog(string message)
    {
        Window.Dispatcher.Invoke(() =>
        {
            MessageBox.Show(Window, message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        });
    }

    public void RunOnUiThread(Action action, bool block = false)
    {
        if (block)
        {
            // Invoke waits for the action to finish; called from the UI thread itself, it runs the
            // action directly.
            Window.Dispatcher.Invoke(action);
        }
        else
        {
            Window.Dispatcher.BeginInvoke(action);
        }
    }

    public string? ShowFileOpenDialog(string filter, string title = "Open File")
    {
        OpenFileDialog dialog = new OpenFileDialog()
        {
            Filter = filter,
            Title = title
        };

        bool? result = dialog.ShowDialog();

        // ShowDialog returns null or false when canceled, and both give a null path.
        return result.GetValueOrDefault() ? dialog.FileName : null;
    }

    public string? ShowFileSaveDialog(string filter, string title = "Save File", string? defaultFileName = null)
    {
        SaveFileDialog dialog = new SaveFileDialog()
        {
            Filter = filter,
            Title = title
        };

        if (defaultFileName != null)
        {
            dialog.FileName = defaultFileName;
        }

        bool? result = dialog.ShowDialog();

        return result.GetValueOrDefault() ? dialog.FileName : null;
    }

    public void RequestClose()
    {
        // Queued without blocking, so the caller continues before the window closes.
        RunOnUiThread(() => { Window.Close(); });
    }

    public void SetLanguage(string languageCode)
    {
        Window.Language = XmlLanguage.GetLanguage(languageCode);
    }

    public bool ShowQuestionDialog(string message)
    {
        // True only when Yes is clicked; closing the box counts as No.
        return Window.Dispatcher.Invoke(() =>
            MessageBox.Show(Window, message, "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question)
            ) == MessageBoxResult.Yes;
    }

    public IFormatProvider GetFormatProvider()
    {
        IFormatProvider? formatProvider = null;
        // Blocking is required: the lambda must assign formatProvider before it is read, and a
        // queued call would leave it null on return.
        RunOnUiThread(() => { formatProvider = Window.Language.GetSpecificCulture(); }, true);
        return formatProvider!;
    }
}
