/*
 * Value sets for a row: its file kind, its encryption state, its progress status and its result
 * reason. Strings labels the last two.
 */
namespace BatchLock.Models;

public enum FileKind { Word, Excel, PowerPoint, Pdf, Zip, LegacyOffice }

public enum CryptState { Unknown, Plain, Encrypted }

public enum ItemStatus { Waiting, Working, Done, Skipped, Error }

public enum ResultReason
{
    None,
    Locked,
    Unlocked,
    AlreadyEncrypted,
    NotEncrypted,
    WrongPassword,
    UnsupportedLegacyFormat,
    FileLocked,
    AccessDenied,
    Unexpected,
}
