/*
 * Each test runs CheckService against its own temporary folder with verify on and 1.5 MB chunks,
 * and records every report as "State index". The Recorder calls back on the engine's thread before
 * each file is opened for reading, so a test can change a chunk file between its write and its
 * read. Dispose removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace App.Media.Tests;

public sealed class CheckServiceTests : IDisposable
{
    // Larger than the engine's 1 MiB buffer, so a chunk takes more than one write.
    private const ulong ChunkSize = 1_500_000UL;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly List<string> reports = new List<string>();

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    private async Task<CheckResult> Run(ulong size, RequestFlag flag, Action<ProgressReport> onReport = null, string target = null, CancellationToken token = default)
    {
        TransferRequest request = new TransferRequest { Source = new ItemMetadata(1, "disk", size), ChunkSize = ChunkSize };
        request.SetFlag(flag);
        request.SetVerify(true);
        request.SetFolder(target ?? folder);
        using CheckService engine = new CheckService();
        return await engine.RunAsync(request, new Recorder(report =>
        {
            reports.Add($"{report.GetState()} {report.GetChunkIndex()}");
            onReport?.Invoke(report);
        }), token);
    }

    [Fact]
    public async Task FullRunWritesEveryChunkThenVerifiesAndPasses()
    {
        // The default flag is Full. 4,000,000 bytes in 1,500,000-byte chunks rounds up to 3
        // chunks, and the last one holds 4,000,000 − 3,000,000 = 1,000,000 bytes.
        CheckResult result = await Run(4_000_000UL, default);

        Assert.True(result.IsPassed());
        Assert.Null(result.GetErrorMessage());
        Assert.Equal(3UL, result.GetTotalCount());
        Assert.Equal(3, result.GetFiles().Count);
        Assert.Equal(0, result.GetFailedCount());
        Assert.Equal(4_000_000UL, result.GetTotalBytes());
        Assert.Equal(folder, result.GetFolder());
        Assert.Equal(new[] { "Writing 0", "Writing 1", "Writing 2", "Verifying 0", "Verifying 1", "Verifying 2" }, reports);
        Assert.Equal(1_000_000L, new FileInfo(Path.Combine(folder, "000002.bin")).Length);
    }

    [Fact]
    public async Task ChunkChangedOrLostBeforeVerifyingFailsItsEntryAndTheRun()
    {
        CheckResult result = await Run(4_000_000UL, default, report =>
        {
            if (report.GetState() != ReportState.Verifying)
            {
                return;
            }
            // A drive that wraps its addresses returns the first chunk's data for the second;
            // the third is gone.
            if (report.GetChunkIndex() == 1)
            {
                // The copy lands before VerifyChunk opens chunk 1. Its first word then holds
                // offset 0 where 1,500,000 is expected.
                File.Copy(Path.Combine(folder, "000000.bin"), Path.Combine(folder, "000001.bin"), true);
            }
            else if (report.GetChunkIndex() == 2)
            {
                // Opening a deleted file throws FileNotFoundException, an IOException, which
                // VerifyChunk turns into that entry's message.
                File.Delete(Path.Combine(folder, "000002.bin"));
            }
        });

        Assert.False(result.IsPassed());
        Assert.Equal(2, result.GetFailedCount());
        Assert.Equal(new[] { false, true, true }, result.GetFiles().ConvertAll(file => file.IsFailed()));
        // The run keeps the earliest error, which here is chunk 1's.
        Assert.Equal(result.GetFiles()[1].GetErrorMessage(), result.GetErrorMessage());
        // The mismatch is at the first byte of the chunk, so the reported position is 0.
        Assert.Contains("000001.bin: 0 ", result.GetErrorMessage());
        Assert.Contains("000002.bin", result.GetFiles()[2].GetErrorMessage());
    }

    [Fact]
    public async Task QuickRunHandlesTheFirstChunkOnly()
    {
        CheckResult result = await Run(4_000_000UL, RequestFlag.Quick);

        Assert.True(result.IsPassed());
        Assert.Equal(1UL, result.GetTotalCount());
        // The Quick flag caps the count at one chunk, whatever the size.
        Assert.Equal(new[] { "Writing 0", "Verifying 0" }, reports);
        Assert.Single(Directory.GetFiles(folder));
    }

    [Fact]
    public async Task MissingFolderThrowsIOException()
    {
        // FileMode.Create in WriteChunk throws DirectoryNotFoundException, which is not caught
        // there. ThrowsAnyAsync accepts this subclass of IOException.
        await Assert.ThrowsAnyAsync<IOException>(() => Run(4_000_000UL, default, target: Path.Combine(folder, "missing")));
    }

    [Fact]
    public async Task CancelledTokenThrowsOperationCanceled()
    {
        // Task.Run with an already cancelled token never starts the work, and awaiting it throws
        // TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Run(4_000_000UL, default, token: new CancellationToken(true)));
    }

    /// <summary>
    /// Reports on the engine's own thread, so a test can change the files before they are read.
    /// </summary>
    private sealed class Recorder : IProgress<ProgressReport>
    {
        private readonly Action<ProgressReport> onReport;

        public Recorder(Action<ProgressReport> onReport)
        {
            this.onReport = onReport;
        }

        public void Report(ProgressReport value)
        {
            onReport(value);
        }
    }
}
