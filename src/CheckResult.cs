/*
 * Holds the outcome of one CheckService run. CheckService builds it from the folder, the disk
 * size, the elapsed time and one CheckFile per chunk, then sets the pass flag, the first error and
 * the chunk count. CapacityCheckWindow uses the parameterless form to turn a thrown exception into
 * a failed result. The failure counts come from the file list, not from the pass flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Media;

/// <summary>
/// The outcome of one write/verify run.
/// </summary>
public sealed class CheckResult
{
    private readonly List<CheckFile> files;
    private readonly string folder;
    private readonly ulong totalBytes;
    private readonly TimeSpan elapsed;
    private bool passed;
    private string errorMessage;
    private int errorCode;
    private ulong totalCount;

    /// <summary>
    /// This gives a null folder, zero bytes, zero time and an empty list, so GetFailedCount returns
    /// 0 even after SetPassed(false).
    /// </summary>
    public CheckResult()
        : this(null, 0UL, TimeSpan.Zero, new List<CheckFile>())
    {
    }

    internal CheckResult(string folder, ulong totalBytes, TimeSpan elapsed, List<CheckFile> files)
    {
        this.folder = folder;
        this.totalBytes = totalBytes;
        this.elapsed = elapsed;
        // The list is stored as given, so GetFiles returns that same list object.
        this.files = files;
    }

    public void SetPassed(bool value)
    {
        passed = value;
    }

    public void SetErrorMessage(string message)
    {
        errorMessage = message;
    }

    public void SetErrorCode(int code)
    {
        errorCode = code;
    }

    public void SetTotalCount(ulong count)
    {
        // CheckService sets this to its chunk count, which matches the number of file entries it
        // adds.
        totalCount = count;
    }

    /// <summary>
    /// The folder the run wrote to.
    /// </summary>
    public string GetFolder()
    {
        return folder;
    }

    public bool IsPassed()
    {
        return passed;
    }

    public string GetErrorMessage()
    {
        return errorMessage;
    }

    public int GetErrorCode()
    {
        return errorCode;
    }

    public ulong GetTotalCount()
    {
        return totalCount;
    }

    public int GetFailedCount()
    {
        // This counts the entries that carry a message. For example, a copied second chunk and a
        // deleted third chunk give 2.
        return files.Count(file => file.IsFailed());
    }

    public ulong GetErrorCount()
    {
        return (ulong)GetFailedCount();
    }

    public ulong GetTotalBytes()
    {
        return totalBytes;
    }

    public TimeSpan GetElapsed()
    {
        return elapsed;
    }

    public List<CheckFile> GetFiles()
    {
        return files;
    }
}

/// <summary>
/// One chunk file of a run. A null message means the chunk read back as written.
/// </summary>
public sealed class CheckFile
{
    private readonly string errorMessage;

    public CheckFile(string errorMessage)
    {
        this.errorMessage = errorMessage;
    }

    public bool IsFailed()
    {
        return errorMessage != null;
    }

    public string GetErrorMessage()
    {
        return errorMessage;
    }
}
