using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace App.Media;

/// <summary>
/// Writes a disk's size as one file a chunk into the request's folder, then reads the files
/// back. Every 8-byte word holds its own offset from the start of the run, so no two chunks
/// hold the same data and a drive that wraps its addresses reads back the wrong words.
/// </summary>
public sealed class CheckService : IDisposable
{
    private const int BufferSize = 1 << 20;

    private readonly byte[] buffer = new byte[BufferSize];
    private readonly byte[] expected = new byte[BufferSize];
    private FileStream stream;

    /// <summary>
    /// Runs off the calling thread. Write errors, such as a full disk, and cancellation are
    /// thrown; a chunk that reads back wrong or not at all fails its entry instead.
    /// </summary>
    public Task<CheckResult> RunAsync(TransferRequest request, IProgress<ProgressReport> progress, CancellationToken token)
    {
        return Task.Run(() => Run(request, progress, token), token);
    }

    public void Dispose()
    {
        stream?.Dispose();
    }

    private CheckResult Run(TransferRequest request, IProgress<ProgressReport> progress, CancellationToken token)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        ulong size = request.Source.GetTotalBytes();
        // Rounds up, so a short last chunk still gets its own file.
        ulong count = size / request.ChunkSize + (size % request.ChunkSize > 0 ? 1UL : 0UL);
        if (request.flag == RequestFlag.Quick)
        {
            count = Math.Min(count, 1UL);
        }
        for (ulong i = 0; i < count; i++)
        {
            progress?.Report(new ProgressReport(ReportState.Writing, i));
            WriteChunk(request, i, size, token);
        }
        List<CheckFile> files = new List<CheckFile>();
        string firstError = null;
        for (ulong i = 0; i < count; i++)
        {
            string error = request.verify ? VerifyChunk(request, i, size, progress, token) : null;
            files.Add(new CheckFile(error));
            firstError ??= error;
        }
        CheckResult result = new CheckResult(request.folder, size, stopwatch.Elapsed, files);
        result.SetPassed(firstError == null);
        result.SetErrorMessage(firstError);
        result.SetTotalCount(count);
        return result;
    }

    private void WriteChunk(TransferRequest request, ulong index, ulong size, CancellationToken token)
    {
        ulong start = index * request.ChunkSize;
        ulong end = Math.Min(start + request.ChunkSize, size);
        using (stream = new FileStream(ChunkPath(request, index), FileMode.Create, FileAccess.Write, FileShare.None, 0))
        {
            for (ulong offset = start; offset < end; offset += BufferSize)
            {
                token.ThrowIfCancellationRequested();
                Fill(buffer, offset);
                stream.Write(buffer, 0, (int)Math.Min(BufferSize, end - offset));
            }
        }
    }

    /// <summary>
    /// Returns null when the chunk reads back as written, else where it does not.
    /// </summary>
    private string VerifyChunk(TransferRequest request, ulong index, ulong size, IProgress<ProgressReport> progress, CancellationToken token)
    {
        progress?.Report(new ProgressReport(ReportState.Verifying, index));
        string path = ChunkPath(request, index);
        ulong start = index * request.ChunkSize;
        ulong end = Math.Min(start + request.ChunkSize, size);
        try
        {
            using (stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 0))
            {
                for (ulong offset = start; offset < end; offset += BufferSize)
                {
                    token.ThrowIfCancellationRequested();
                    int length = (int)Math.Min(BufferSize, end - offset);
                    Fill(expected, offset);
                    int read = stream.ReadAtLeast(buffer.AsSpan(0, length), length, false);
                    int same = buffer.AsSpan(0, read).CommonPrefixLength(expected.AsSpan(0, length));
                    if (same < length)
                    {
                        return $"{path}: {offset - start + (ulong)same} バイト目が書き込んだデータと一致しません";
                    }
                }
            }
        }
        catch (IOException ex)
        {
            return $"{path}: {ex.Message}";
        }
        return null;
    }

    private static string ChunkPath(TransferRequest request, ulong index)
    {
        return Path.Combine(request.folder, $"{index:D6}.bin");
    }

    private static void Fill(byte[] target, ulong offset)
    {
        for (int i = 0; i < target.Length; i += 8)
        {
            BinaryPrimitives.WriteUInt64LittleEndian(target.AsSpan(i), offset + (ulong)i);
        }
    }
}
