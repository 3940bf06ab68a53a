/*
 * Waits for the browser's redirect after authorization by serving minimal HTTP on loopback
 * listeners. One accept loop per listener hands each connection to its own answer task. The first
 * request to the expected path that carries a query completes a shared completion source, which
 * ends the wait. On return or cancellation, the loops are stopped and all accept and answer tasks
 * are awaited before the method finishes.
 */
namespace Jalronor.Sdk.Desktop.OAuth.Duende.Tokens;

using Jalronor.Sdk.Desktop.Network;
using global::Duende.IdentityModel.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

internal static class LoopbackReturn
{ 
    /// <summary>
    /// A request head whose blank line does not appear within 16 KiB is dropped without a response.
    /// </summary>
    private const int MostHeadBytes = 16 * 1024;

    public static async Task<AuthorizeResponse> WaitAsync(IReadOnlyList<ILoopbackListener> listeners,
        string path, string product, CultureInfo culture, CancellationToken cancellationToken)
    {
        // Asynchronous continuations keep TrySetResult in an answer task from running the caller's
        // code inline on that task.
        TaskCompletionSource<AuthorizeResponse> received = new(TaskCreationOptions.RunContinuationsAsynchronously);
        using CancellationTokenSource stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        List<Task> answering = [];
        Task[] accepting = listeners.Select(listener => Task.Run(async () =>
        {
            while (!stop.IsCancellationRequested)
            {
                Stream connection;
                try
                {
                    connection = await listener.AcceptAsync(stop.Token).ConfigureAwait(false);
                }
                catch (Exception fault) when (fault is OperationCanceledException or ObjectDisposedException)
                {
                    break;
                }
                // The list is shared by accept loops on pool threads and by the finally block.
                lock (answering)
                {
                    answering.Add(AnswerAsync(connection, path, product, culture, received, stop.Token));
                }
            }
        }, CancellationToken.None)).ToArray();

        try
        {
            // The caller's token can end the wait even if no request ever arrives.
            return await received.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            await stop.CancelAsync().ConfigureAwait(false);
            // Accept loops finish first, so no answer task can be added after the snapshot below.
            await Task.WhenAll(accepting).ConfigureAwait(false);
            Task[] pending;
            lock (answering)
            {
                pending = [.. answering];
            }
            await Task.WhenAll(pending).ConfigureAwait(false);
        }
    }

    private static async Task AnswerAsync(Stream connection, string path, string product, CultureInfo culture,
        TaskCompletionSource<AuthorizeResponse> received, CancellationToken cancellationToken)
    {
        await using ConfiguredAsyncDisposable ignored = connection.ConfigureAwait(false);
        // I/O failures, cancellation and disposal are swallowed, so one broken connection does not
        // fault the final WhenAll.
        try
        {
            string? target = await TargetAsync(connection, cancellationToken).ConfigureAwait(false);
            if (target == null)
            {
                return;
            }
            Uri address = new Uri(new Uri("http://127.0.0.1"), target);
            if (!string.Equals(address.AbsolutePath, path, StringComparison.Ordinal))
            {
                await WriteAsync(connection, "404 Not Found",
                    [], cancellationToken).ConfigureAwait(false);
                return;
            }
            // An empty query ("" or "?") means parameters may sit in the fragment, which browsers
            // never send; the Reading page's script turns it into a query and reloads.
            if (address.Query.Length <= 1)
            {
                await WriteAsync(connection, "200 OK",
                    ReturnPage.Reading(product, culture), cancellationToken).ConfigureAwait(false);
                return;
            }
            await WriteAsync(connection, "200 OK",
                ReturnPage.Done(product, culture), cancellationToken).ConfigureAwait(false);
            // Only the first such request wins, because later TrySetResult calls are ignored.
            received.TrySetResult(new AuthorizeResponse(address.AbsoluteUri));
        }
        catch (Exception e) when (e is IOException or OperationCanceledException or ObjectDisposedException)
        {
        }
    }

    private static async Task<string?> TargetAsync(Stream connection, CancellationToken cancellationToken)
    {
        byte[] buffer = new byte[MostHeadBytes];
        int read = 0;
        while (read < buffer.Length)
        {
            int chunk = await connection.ReadAsync(buffer.AsMemory(read), cancellationToken).ConfigureAwait(false);
            if (chunk == 0)
            {
                return default;
            }
            read += chunk;
            // The whole buffer is decoded again after each chunk, since the blank line may span
            // chunk boundaries.
            string head = Encoding.ASCII.GetString(buffer, 0, read);
            if (!head.Contains("\r\n\r\n", StringComparison.Ordinal))
            {
                continue;
            }
            // "GET /cb?code=x HTTP/1.1" splits into three parts and yields "/cb?code=x". Other
            // methods or targets not starting with '/' give null, and the connection closes
            // unanswered.
            string[] line = head[..head.IndexOf("\r\n", StringComparison.Ordinal)].Split(' ');
            return line is [ "GET", string path, .. ] && path.StartsWith('/')
                ? path
                : default;
        }
        return default;
    }

    /// <remarks>
    /// The <c>Connection: close</c> header plus the caller's disposal is what tells the browser the
    /// response is complete: nothing waits here for the client to go away.
    /// </remarks>
    private static async Task WriteAsync(Stream connection, string status, byte[] page, CancellationToken cancellationToken)
    {
        byte[] head = Encoding.ASCII.GetBytes(
            $"HTTP/1.1 {status}\r\n" +
            $"Content-Type: text/html; charset=utf-8\r\nContent-Length: {page.Length.ToString(CultureInfo.InvariantCulture)}\r\n" +
            "Cache-Control: no-store\r\nConnection: close\r\n\r\n");
        await connection.WriteAsync(head, cancellationToken).ConfigureAwait(false);
        await connection.WriteAsync(page, cancellationToken).ConfigureAwait(false);
        await connection.FlushAsync(cancellationToken).ConfigureAwait(false);
    }
}
