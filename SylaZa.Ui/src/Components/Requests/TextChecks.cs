namespace SylaZa.Ui.Components.Requests;

// \brief This class runs one showing's delayed, superseding text validation and keeps the latest result.
// \remarks Asking again about the same text and schema is ignored; asking about anything else cancels the
// validation in flight and starts a fresh one.
internal sealed class TextChecks<TFound> : IDisposable {
    private CancellationTokenSource? _running;
    private (string Text, string Schema)? _asked;

    public IReadOnlyList<TFound>? Found {get; private set;}

    /// <summary>Whether a result holds for the schema in force now.</summary>
    /// \param schema What the validation judges, compared by exact text.
    /// \returns Whether validated.
    public bool Holds(string schema) => _asked is {} asked && string.Equals(asked.Schema, schema, StringComparison.Ordinal);

    /// <summary>Validates the value, superseding a validation already asked for the same thing.</summary>
    /// \param text The value to validate.
    /// \param schema What validates it.
    /// \param pause How long to wait out typing before validating.
    /// \param time The clock behind the delay.
    /// \param validate Associated validate.
    /// \param redraw To show the result once it has arrived.
    public void Ask(string text, string schema, TimeSpan pause, TimeProvider time, Func<string, string, CancellationToken, Task<IReadOnlyList<TFound>>> validate, Func<Task> redraw) {
        // A repeat of the same text and schema, compared ordinally, keeps the run in flight and
        // its result instead of restarting.
        if(_asked is {} asked && string.Equals(asked.Text, text, StringComparison.Ordinal) && Holds(schema))
            return;

        // The request is recorded before the old run is cancelled, so Holds answers for the newest
        // schema even while it runs.
        _asked = (text, schema);

        Stop();

        _running = new CancellationTokenSource();
        // The task is not awaited; results arrive through Found and the redraw callback, and
        // cancellation stops a superseded run.
        _ = RunAsync(text, schema, pause, time, validate, redraw, _running.Token);
    }

    /// <summary>Forget.</summary>
    public void Forget() {
        Stop();
        _asked = null;
        Found = null;
    }

    /// <summary>Dispose.</summary>
    public void Dispose() => Stop();

    private async Task RunAsync(string text, string schema, TimeSpan pause, TimeProvider time, Func<string, string, CancellationToken, Task<IReadOnlyList<TFound>>> validate, Func<Task> redraw, CancellationToken cancellationToken) {
        try {
            if(pause > TimeSpan.Zero)
                await Task.Delay(pause, time, cancellationToken);

            Task<IReadOnlyList<TFound>> validating = validate(text, schema, cancellationToken);

            // With no pause and a validator that finished synchronously, the result is set without
            // a redraw, since the caller is still rendering.
            if(pause == TimeSpan.Zero && validating.IsCompletedSuccessfully) {
                Found = validating.Result;
                return;
            }

            IReadOnlyList<TFound> found = await validating;

            // A run superseded while awaiting must not overwrite Found with its stale result.
            if(cancellationToken.IsCancellationRequested)
                return;

            Found = found;

            await redraw();
        } catch(OperationCanceledException) when(cancellationToken.IsCancellationRequested) {
            return;
        }
    }

    private void Stop() {
        // Cancelling before disposing lets the running task observe its token; the field is
        // cleared so a second Stop does nothing.
        _running?.Cancel();
        _running?.Dispose();
        _running = null;
    }
}
