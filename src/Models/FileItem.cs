/*
 * Holds one file's path, kind and encryption state together with its latest status, reason and
 * optional detail, and turns these into display labels. SetResult stores the three result values
 * and then calls RefreshLocalizedLabels. That method rebuilds both labels through Strings.Instance
 * and raises PropertyChanged for each. The labels are stored rather than computed on read, so the
 * method must be called again after Strings.Instance.Language changes.
 */
using System.ComponentModel;
using BatchLock.Localization;

namespace BatchLock.Models;

/// <summary>
/// One row of the list; keeps its labels in the current language and raises PropertyChanged so
/// the list updates.
/// </summary>
public class FileItem : INotifyPropertyChanged
{
    private ItemStatus _status = ItemStatus.Waiting;
    private ResultReason _reason = ResultReason.None;
    private string? _detail;

    public FileItem(string fullPath, FileKind kind, CryptState cryptState)
    {
        FullPath = fullPath;
        Kind = kind;
        CryptState = cryptState;
        RefreshLocalizedLabels();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string FullPath { get; }
    public FileKind Kind { get; }
    public CryptState CryptState { get; set; }
    public string StatusLabel { get; private set; } = "";
    public string ResultLabel { get; private set; } = "";

    public void SetResult(ItemStatus status, ResultReason reason, string? detail = null)
    {
        _status = status;
        _reason = reason;
        _detail = detail;
        RefreshLocalizedLabels();
    }

    public void RefreshLocalizedLabels()
    {
        StatusLabel = Strings.Instance.StatusLabel(_status);
        string cause = Strings.Instance.ReasonLabel(_reason);
        // A detail is added after the reason label with a colon. For example, Unexpected with
        // "disk full" gives "Unexpected error: disk full" in English. Without a detail the reason
        // label stands alone, and for None it is empty.
        ResultLabel = _detail == null ? cause : $"{cause}: {_detail}";
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusLabel)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ResultLabel)));
    }
}
