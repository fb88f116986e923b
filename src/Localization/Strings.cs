/*
 * Gives every user-facing text in Japanese or English from one shared instance. T picks between
 * its two literal strings by the current Language, so every property and method works out its text
 * at the moment it is called. Language starts from the UI culture and can be changed at run time.
 * FileItem reads StatusLabel and ReasonLabel through Instance whenever it relabels a row.
 */
using System.Globalization;
using BatchLock.Models;

namespace BatchLock.Localization;

public enum AppLanguage { Japanese, English }

/// <summary>
/// Every text the window and the list show, in the selected language; each member is read anew
/// on each access, so a language switch applies to the next text shown.
/// </summary>
public sealed class Strings
{
    public static Strings Instance { get; } = new();

    /// <summary>
    /// Set once when Instance is built: "ja" comes from any Japanese UI culture, such as ja-JP, and
    /// gives Japanese. Every other culture gives English, including the invariant one, whose
    /// two-letter name is "iv".
    /// </summary>
    public AppLanguage Language { get; set; } =
        CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? AppLanguage.Japanese : AppLanguage.English;

    private string T(string ja, string en) => Language == AppLanguage.Japanese ? ja : en;

    public string SupportedFilesFilterLabel => T("対応ファイル", "Supported files");
    public string AllFilesFilterLabel => T("すべてのファイル", "All files");
    public string SelectFilesDialogTitle => T("ファイルを選択", "Select files");
    public string PasswordGeneratedCopied =>
        T("パスワードを生成してクリップボードにコピーしました", "Password generated and copied to the clipboard");
    public string PasswordCopied => T("パスワードをコピーしました", "Password copied to the clipboard");
    public string EnterPassword => T("パスワードを入力してください", "Enter a password");
    public string NoFiles => T("ファイルがありません", "There are no files in the list");
    public string Processing => T("処理中...", "Processing...");

    public string AddedSummary(int added, int unsupported) =>
        T($"{added} 件を追加しました（未対応 {unsupported} 件）", $"Added {added} file(s), {unsupported} unsupported");

    /// <summary>
    /// Only the English text treats one item apart. FileCount(1) gives "1 file" and FileCount(0)
    /// gives "0 files", while Japanese uses the same counter form for every number.
    /// </summary>
    public string FileCount(int count) => T($"{count} 件", count == 1 ? "1 file" : $"{count} files");

    /// <summary>
    /// lockMode picks the Lock or the Unlock wording. The done, skipped and failed counts appear in
    /// the same order in both languages.
    /// </summary>
    public string OperationSummary(bool lockMode, int done, int skipped, int failed) => lockMode
        ? T($"ロック: 完了 {done} / スキップ {skipped} / 失敗 {failed}", $"Lock: {done} done, {skipped} skipped, {failed} failed")
        : T($"解除: 完了 {done} / スキップ {skipped} / 失敗 {failed}", $"Unlock: {done} done, {skipped} skipped, {failed} failed");

    /// <summary>
    /// Any status not named above falls to the default arm. Among ItemStatus's members that is only
    /// Error, so the arm reads Error.
    /// </summary>
    public string StatusLabel(ItemStatus status) => status switch
    {
        ItemStatus.Waiting => T("待機中", "Waiting"),
        ItemStatus.Working => T("処理中", "Working"),
        ItemStatus.Done => T("完了", "Done"),
        ItemStatus.Skipped => T("スキップ", "Skipped"),
        _ => T("エラー", "Error"),
    };

    /// <summary>
    /// ResultReason.None falls to the default arm and gives an empty string, so a row with no
    /// result yet shows a blank result label. Any value outside the enum does the same.
    /// </summary>
    public string ReasonLabel(ResultReason reason) => reason switch
    {
        ResultReason.Locked => T("ロックしました", "Locked"),
        ResultReason.Unlocked => T("解除しました", "Unlocked"),
        ResultReason.AlreadyEncrypted => T("既に暗号化されています", "Already encrypted"),
        ResultReason.NotEncrypted => T("暗号化されていません", "Not encrypted"),
        ResultReason.WrongPassword => T("パスワードが違います", "Wrong password"),
        ResultReason.UnsupportedLegacyFormat =>
            T("旧形式 (.doc/.xls/.ppt) には対応していません", "Legacy formats (.doc/.xls/.ppt) are not supported"),
        ResultReason.FileLocked => T("ほかのプログラムが使用中です", "The file is in use by another program"),
        ResultReason.AccessDenied => T("アクセスが拒否されました", "Access denied"),
        ResultReason.Unexpected => T("予期しないエラー", "Unexpected error"),
        _ => "",
    };
}
