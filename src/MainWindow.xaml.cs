/*
 * Keeps an observable list of FileItem entries, filled from drops, the open dialog and
 * command-line arguments, with each path classified by FileInspector before it is listed. Lock and
 * unlock walk a snapshot of that list one file at a time. Each file's work runs on a thread-pool
 * task, and each outcome is written back to its item on the UI thread. The _isProcessing flag, set
 * only through SetProcessing, turns away drops, clearing, removal and a second run while a batch
 * is underway. Language changes update the shared Strings instance and then ask every listed item
 * and the header to rebuild their text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BatchLock.Localization;
using BatchLock.Models;
using BatchLock.Services;
using Microsoft.Win32;
using Wpf.Ui.Appearance;

namespace BatchLock;

public partial class MainWindow : Wpf.Ui.Controls.FluentWindow
{
    /// <summary>
    /// The list view binds directly to this collection, and the header count is kept in step
    /// through its CollectionChanged event.
    /// </summary>
    private readonly ObservableCollection<FileItem> _items = new();
    /// <summary>
    /// Needed because the async handlers hand control back to the UI thread between files, so input
    /// events can arrive mid-batch.
    /// </summary>
    private bool _isProcessing;

    // Rebuilt on each access so the open dialog tracks the selected language.
    private static string FileDialogFilter =>
        Strings.Instance.SupportedFilesFilterLabel + "|" +
        "*.docx;*.docm;*.dotx;*.dotm;*.xlsx;*.xlsm;*.xltx;*.xltm;" +
        "*.pptx;*.pptm;*.potx;*.potm;*.ppsx;*.ppsm;*.pdf;*.zip" + "|" +
        Strings.Instance.AllFilesFilterLabel + "|*.*";

    public MainWindow()
    {
        InitializeComponent();
        FileList.ItemsSource = _items;
        _items.CollectionChanged += (_, _) => UpdateHeader();
        // CollectionChanged only fires on later edits, so the header and empty hint are set once
        // here for the initial empty list.
        UpdateHeader();

        // Reflect the current UI language in the menu check marks.
        MenuLangJa.IsChecked = Strings.Instance.Language == AppLanguage.Japanese;
        MenuLangEn.IsChecked = Strings.Instance.Language == AppLanguage.English;
    }

    // ---------- window / theme ----------

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Follow the OS light / dark setting and track it live.
        ApplicationThemeManager.ApplySystemTheme();
        Wpf.Ui.Appearance.SystemThemeWatcher.Watch(
            this, Wpf.Ui.Controls.WindowBackdropType.Mica, true);

        // Command-line paths take the same route as dropped ones, so folders are walked,
        // duplicates are ignored and the status line reports the counts.
        if (Application.Current is App app && app.StartupFiles is { Length: > 0 })
            AddPaths(app.StartupFiles);
    }

    // ---------- language ----------

    private void BtnLanguage_Click(object sender, RoutedEventArgs e)
    {
        if (BtnLanguage.ContextMenu is System.Windows.Controls.ContextMenu menu)
        {
            // WPF opens a ContextMenu on right click only, so a left click opens it by hand,
            // anchored to the button.
            menu.PlacementTarget = BtnLanguage;
            menu.IsOpen = true;
        }
    }

    private void MenuLangJa_Click(object sender, RoutedEventArgs e) =>
        SetLanguage(AppLanguage.Japanese);

    private void MenuLangEn_Click(object sender, RoutedEventArgs e) =>
        SetLanguage(AppLanguage.English);

    private void SetLanguage(AppLanguage language)
    {
        // The check marks are set before the early return, so they match the chosen language even
        // when the language is unchanged.
        MenuLangJa.IsChecked = language == AppLanguage.Japanese;
        MenuLangEn.IsChecked = language == AppLanguage.English;
        if (Strings.Instance.Language == language) return;

        Strings.Instance.Language = language;
        // Items hold labels built from Strings, so without this refresh the rows would keep
        // showing the previous language.
        foreach (var item in _items) item.RefreshLocalizedLabels();
        UpdateHeader();
    }


    // Drop anywhere in the window to add files.
    private void Window_DragOver(object sender, DragEventArgs e)
    {
        // Copy is offered only for file drops while idle; None gives the no-drop cursor, and
        // Window_Drop repeats the idle check.
        e.Effects = !_isProcessing && e.Data.GetDataPresent(DataFormats.FileDrop)
            ? DragDropEffects.Copy
            : DragDropEffects.None;
        e.Handled = true;
    }

    private void Window_Drop(object sender, DragEventArgs e)
    {
        if (_isProcessing) return;
        // For FileDrop the data is a string array of paths; any other format is ignored.
        if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            AddPaths(paths);
    }

    // ---------- list editing ----------

    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Multiselect = true,
            Filter = FileDialogFilter,
            Title = Strings.Instance.SelectFilesDialogTitle,
        };
        // ShowDialog returns bool?, and only true means the user confirmed a selection.
        if (dialog.ShowDialog(this) == true)
            AddPaths(dialog.FileNames);
    }

    private void AddPaths(IEnumerable<string> paths)
    {
        // Duplicates increment neither counter, so they are silently left out of the summary.
        int added = 0, unsupported = 0;

        foreach (var path in paths)
        {
            if (File.Exists(path))
            {
                // AddFile answers true for added, false for unsupported and null for a duplicate;
                // null matches no case and is not counted.
                switch (AddFile(path))
                {
                    case true: added++; break;
                    case false: unsupported++; break;
                }
            }
            else if (Directory.Exists(path))
            {
                // Subfolders that cannot be read are passed over; hidden and system folders are
                // still walked.
                var walk = new EnumerationOptions
                {
                    RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0,
                };
                // Enumeration is lazy, so files are inspected and added while the walk is still
                // running.
                foreach (var file in Directory.EnumerateFiles(path, "*", walk))
                {
                    // Only files found by walking a folder are filtered; a hidden file dropped
                    // directly is still added. A file gone since the walk listed it is passed over.
                    try
                    {
                        if ((File.GetAttributes(file) & FileAttributes.Hidden) != 0) continue;
                    }
                    catch (IOException) { continue; }
                    switch (AddFile(file))
                    {
                        case true: added++; break;
                        case false: unsupported++; break;
                    }
                }
            }
        }

        // Example: dropping a folder holding three new .docx files, one .txt and one file already
        // listed gives added 3 and unsupported 1.
        StatusText.Text = Strings.Instance.AddedSummary(added, unsupported);
    }

    private bool? AddFile(string path)
    {
        // Duplicates are matched by path text, ordinally and ignoring case, with one linear scan
        // of the list per candidate.
        if (_items.Any(i => string.Equals(i.FullPath, path, StringComparison.OrdinalIgnoreCase)))
            return null; // duplicate, ignore
        // Inspect returns null both for unknown extensions and for files whose content does not
        // match their extension.
        var item = FileInspector.Inspect(path);
        if (item == null) return false;
        _items.Add(item);
        return true;
    }

    private void BtnClear_Click(object sender, RoutedEventArgs e)
    {
        if (_isProcessing) return;
        _items.Clear();
        StatusText.Text = "";
    }

    private void MenuRemove_Click(object sender, RoutedEventArgs e) => RemoveSelected();

    private void FileList_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Delete) { RemoveSelected(); e.Handled = true; }
    }

    private void RemoveSelected()
    {
        if (_isProcessing) return;
        // The selection is copied first, because removing items from the source changes
        // SelectedItems while it is being enumerated.
        foreach (var item in FileList.SelectedItems.Cast<FileItem>().ToList())
            _items.Remove(item);
    }

    private void UpdateHeader()
    {
        CountText.Text = Strings.Instance.FileCount(_items.Count);
        EmptyHint.Visibility = _items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    // ---------- password ----------

    private void BtnGenerate_Click(object sender, RoutedEventArgs e)
    {
        // The password goes into the box and onto the clipboard; passing true to SetDataObject
        // keeps the clipboard data after the app exits.
        string pw = PasswordGenerator.Create(16);
        PwBox.Password = pw;
        Clipboard.SetDataObject(pw, true);
        StatusText.Text = Strings.Instance.PasswordGeneratedCopied;
    }

    private void BtnCopy_Click(object sender, RoutedEventArgs e)
    {
        // An empty box leaves the clipboard untouched.
        if (PwBox.Password.Length == 0) return;
        Clipboard.SetDataObject(PwBox.Password, true);
        StatusText.Text = Strings.Instance.PasswordCopied;
    }

    // ---------- lock / unlock ----------

    private async void BtnLock_Click(object sender, RoutedEventArgs e) => await ProcessAsync(lockMode: true);
    private async void BtnUnlock_Click(object sender, RoutedEventArgs e) => await ProcessAsync(lockMode: false);

    private async System.Threading.Tasks.Task ProcessAsync(bool lockMode)
    {
        // ProcessAsync can be reached from two async void handlers, so this guard stops a second
        // batch from starting.
        if (_isProcessing) return;

        // The password and the ZIP AES option are read on the UI thread before any background work
        // starts.
        string password = PwBox.Password;
        if (password.Length == 0)
        {
            StatusText.Text = Strings.Instance.EnterPassword;
            PwBox.Focus();
            return;
        }
        if (_items.Count == 0)
        {
            StatusText.Text = Strings.Instance.NoFiles;
            return;
        }

        bool zipAes = ChkZipAes.IsChecked == true;
        SetProcessing(true);

        int done = 0, skipped = 0, failed = 0;
        int total = _items.Count;
        Progress.Value = 0;
        // Every item advances the bar exactly once, whether it is skipped, succeeds or fails, so
        // the bar ends at total.
        Progress.Maximum = total;

        try
        {
            // Items are shared with the list, so each SetResult call updates the visible row
            // directly.
            foreach (var item in _items.ToList()) // snapshot
            {
                // Pre-screen obvious no-ops so they don't inflate the failure count.
                if (item.Kind == FileKind.LegacyOffice)
                {
                    // Handled below (the router rejects legacy formats).
                }
                else if (lockMode && item.CryptState == CryptState.Encrypted)
                {
                    // CryptState comes from inspection or from a previous successful run, and an
                    // already locked file is not locked again.
                    item.SetResult(ItemStatus.Skipped, ResultReason.AlreadyEncrypted);
                    skipped++;
                    Progress.Value++;
                    continue;
                }
                else if (!lockMode && item.CryptState == CryptState.Plain)
                {
                    item.SetResult(ItemStatus.Skipped, ResultReason.NotEncrypted);
                    skipped++;
                    Progress.Value++;
                    continue;
                }

                // LegacyOffice items reach this point as well; CryptoRouter throws for them, and
                // they are counted as failures with UnsupportedLegacyFormat.
                item.SetResult(ItemStatus.Working, ResultReason.None);

                try
                {
                    // File work runs off the UI thread, and the await resumes on it, so the
                    // SetResult and Progress updates below stay on the UI thread.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        // The exclusive-open check runs first, so a file held open elsewhere is
                        // reported as FileLocked or AccessDenied before any crypto work starts.
                        EnsureWritable(item.FullPath);
                        if (lockMode) CryptoRouter.Lock(item, password, zipAes);
                        else CryptoRouter.Unlock(item, password);
                    });

                    item.SetResult(ItemStatus.Done, lockMode ? ResultReason.Locked : ResultReason.Unlocked);
                    // State changes only on success, so running Lock again later skips this file
                    // as already encrypted.
                    item.CryptState = lockMode ? CryptState.Encrypted : CryptState.Plain;
                    done++;
                }
                catch (CryptoException ex)
                {
                    // Services report known outcomes, such as a wrong password, through the
                    // ResultReason carried by CryptoException.
                    item.SetResult(ItemStatus.Error, ex.Reason, ex.Detail);
                    failed++;
                }
                catch (Exception ex)
                {
                    // Any other exception is recorded against this file only, and the batch moves
                    // on to the next item.
                    item.SetResult(ItemStatus.Error, ResultReason.Unexpected, ex.Message);
                    failed++;
                }

                Progress.Value++;
            }
        }
        finally
        {
            // The finally block restores the controls and clears the flag even if an exception
            // escapes the loop.
            SetProcessing(false);
        }

        StatusText.Text = Strings.Instance.OperationSummary(lockMode, done, skipped, failed);
    }

    private static void EnsureWritable(string path)
    {
        try
        {
            // The file is opened for read and write with no sharing and closed at once. A sharing
            // violation raises IOException, mapped to FileLocked. A read-only file or a denied ACL
            // raises UnauthorizedAccessException, mapped to AccessDenied.
            using var _ = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException ex)
        {
            throw new CryptoException(ResultReason.FileLocked, detail: ex.Message, inner: ex);
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new CryptoException(ResultReason.AccessDenied, detail: ex.Message, inner: ex);
        }
    }

    private void SetProcessing(bool processing)
    {
        // FileList itself stays enabled; removal through it is blocked by the flag checked in
        // RemoveSelected instead.
        _isProcessing = processing;
        BtnLock.IsEnabled = !processing;
        BtnUnlock.IsEnabled = !processing;
        BtnAdd.IsEnabled = !processing;
        BtnClear.IsEnabled = !processing;
        PwBox.IsEnabled = !processing;
        Progress.Visibility = processing ? Visibility.Visible : Visibility.Collapsed;
        // Only the start of a run writes status here; ProcessAsync writes the summary after the
        // run ends.
        if (processing) StatusText.Text = Strings.Instance.Processing;
    }

}
