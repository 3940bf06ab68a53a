namespace SylaZa.Contracts.Requests;

/// <summary>
///     A TaggedChoice: the chosen kind (<see cref="Type" />) and its content.
///     Every kind's content always exists on the draft – switching the kind never
///     throws away what was typed before. Read <see cref="Chosen" /> for the value
///     that is actually in effect: the body the chosen kind carries, or
///     <see cref="None" /> when the chosen kind has no content. The other
///     kinds' content is kept.
/// </summary>
public sealed record BodyDraft
{
    /// <summary>
    ///     "No body" – with no kind chosen, what the request carries.
    /// </summary>
    public static BodyDraft None { get; } = new();

    /// <summary>
    ///     The chosen kind.
    /// </summary>
    public BodyType Type { get; init; }

    public string Json { get; init; } = string.Empty;

    public string Text { get; init; } = string.Empty;

    public IReadOnlyList<RequestRow> Form { get; init; } = Array.Empty<RequestRow>();

    public IReadOnlyList<MultipartRow> Multipart { get; init; } = Array.Empty<MultipartRow>();

    /// <summary>
    ///     Read by the send – "" means there is no file to read.
    /// </summary>
    public string BinaryPath { get; init; } = string.Empty;

    /// <summary>
    /// Chosen copies this only for Binary. Other kinds' chosen drafts get this default back.
    /// </summary>
    public string BinaryContentType { get; init; } = "application/octet-stream";

    public string GraphQlQuery { get; init; } = string.Empty;

    public string GraphQlVariables { get; init; } = string.Empty;

    public string Xml { get; init; } = string.Empty;

    /// <summary>
    ///     The body that is actually in effect: what the KIND CHOSEN carries. A chosen
    ///     kind never carries another kind's content.
    ///     <see cref="BodyType.None" /> chosen is <see cref="None" />.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public BodyDraft Chosen => Type switch
    {
        BodyType.Json => new BodyDraft { Type = Type, Json = Json },
        BodyType.Text => new BodyDraft { Type = Type, Text = Text },
        BodyType.Form => new BodyDraft { Type = Type, Form = Form },
        BodyType.Multipart => new BodyDraft { Type = Type, Multipart = Multipart },
        BodyType.Binary => new BodyDraft { Type = Type, BinaryPath = BinaryPath, BinaryContentType = BinaryContentType },
        BodyType.GraphQl => new BodyDraft { Type = Type, GraphQlQuery = GraphQlQuery, GraphQlVariables = GraphQlVariables },
        BodyType.Xml => new BodyDraft { Type = Type, Xml = Xml },
        _ => None
    };

    /// <summary>
    ///     Value equality over the chosen kind and its content. This record has
    ///     collection-valued members, so its compiler-synthesised Equals would compare
    ///     collection references; this overrides it to compare
    ///     collections element-wise.
    /// </summary>
    public bool Equals(BodyDraft? other)
    {
        // A different kind is never equal, even with matching content. With the same kind only
        // that kind's content counts, so two Json drafts with Json "{}" are equal whatever their
        // Text holds.
        if (other is null || Type != other.Type)
        {
            return false;
        }

        // A kind without a case here, such as None, carries no content, so two drafts of that kind
        // are always equal. Rows are compared in list order with each row's own Equals.
        return Type switch
        {
            BodyType.Json => string.Equals(Json, other.Json, StringComparison.Ordinal),
            BodyType.Text => string.Equals(Text, other.Text, StringComparison.Ordinal),
            BodyType.Form => Form.SequenceEqual(other.Form),
            BodyType.Multipart => Multipart.SequenceEqual(other.Multipart),
            BodyType.Binary => string.Equals(BinaryPath, other.BinaryPath, StringComparison.Ordinal) &&
                               string.Equals(BinaryContentType, other.BinaryContentType, StringComparison.Ordinal),
            BodyType.GraphQl => string.Equals(GraphQlQuery, other.GraphQlQuery, StringComparison.Ordinal) &&
                                string.Equals(GraphQlVariables, other.GraphQlVariables, StringComparison.Ordinal),
            BodyType.Xml => string.Equals(Xml, other.Xml, StringComparison.Ordinal),
            _ => true
        };
    }

    /// <summary>
    ///     Hash that matches <see cref="Equals(BodyDraft?)" />: collections are folded
    ///     element-wise so structurally equal drafts hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        var code = new HashCode();
        // For a kind with no case below, Type is the only input.
        code.Add(Type);
        // Only the chosen kind's content is folded in, as Equals compares only that. Folding in
        // other kinds would give equal drafts different hashes.
        switch (Type)
        {
            case BodyType.Json:
                code.Add(Json, StringComparer.Ordinal);
                break;
            case BodyType.Text:
                code.Add(Text, StringComparer.Ordinal);
                break;
            case BodyType.Form:
                // Rows go in one by one in list order, to match the order-sensitive comparison in
                // Equals.
                foreach (RequestRow row in Form)
                {
                    code.Add(row);
                }

                break;
            case BodyType.Multipart:
                foreach (MultipartRow row in Multipart)
                {
                    code.Add(row);
                }

                break;
            case BodyType.Binary:
                code.Add(BinaryPath, StringComparer.Ordinal);
                code.Add(BinaryContentType, StringComparer.Ordinal);
                break;
            case BodyType.GraphQl:
                code.Add(GraphQlQuery, StringComparer.Ordinal);
                code.Add(GraphQlVariables, StringComparer.Ordinal);
                break;
            case BodyType.Xml:
                code.Add(Xml, StringComparer.Ordinal);
                break;
        }

        return code.ToHashCode();
    }

    /// <summary>
    ///     Prints the stored members; <see cref="Chosen" /> is left out because each
    ///     chosen draft has a chosen draft of its own.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Type = ").Append(Type.ToString());
        builder.Append(", Json = ").Append(Json);
        builder.Append(", Text = ").Append(Text);
        // The lists are appended as objects, so the text shows each list's ToString rather than
        // its rows.
        builder.Append(", Form = ").Append(Form);
        builder.Append(", Multipart = ").Append(Multipart);
        builder.Append(", BinaryPath = ").Append(BinaryPath);
        builder.Append(", BinaryContentType = ").Append(BinaryContentType);
        builder.Append(", GraphQlQuery = ").Append(GraphQlQuery);
        builder.Append(", GraphQlVariables = ").Append(GraphQlVariables);
        builder.Append(", Xml = ").Append(Xml);
        // True tells the record's ToString that members were written, so it adds a space before
        // the closing brace.
        return true;
    }
}
