/*
 * Checks VariableSubstitution built from a variable list, a time provider and a seeded Random. The
 * tests cover how placeholders are replaced in addresses and text, what is reported when a name is
 * missing, and how a dollar-prefixed name is treated.
 */
using SylaZa.Domain.Environments;
using SylaZa.Domain.Sending;

namespace Renromex.Tests.Domain;

public sealed class VariableSubstitutionTests
{
    /// <summary>
    /// A plain, non-secret variable.
    /// </summary>
    private static Variable Named(string name, string value) => new() { Name = name, Value = value, Secret = false };

    [Fact]
    public void Replaces_placeholders_with_the_first_variable_of_a_name_and_encodes_them_in_the_query()
    {
        // host appears twice, and only its first value is expected in the output.
        var substitution = VariableSubstitution.Over(
            [Named("host", "127.0.0.1:8080"), Named("q", "a&b"), Named("host", "ignored")],
            TimeProvider.System,
            new Random(7));

        // In an address, q's value a&b is encoded as a%26b in the query. Replace on a body inserts
        // text unchanged.
        Assert.Equal("http://127.0.0.1:8080/items?find=a%26b", substitution.ReplaceInAddress("http://{{host}}/items?find={{q}}"));
        Assert.Equal("{\"at\":\"127.0.0.1:8080\"}", substitution.Replace("{\"at\":\"{{host}}\"}"));
        Assert.Null(substitution.Refusal);
    }

    [Fact]
    public void An_unresolved_placeholder_stays_as_written_and_is_refused_by_name()
    {
        var substitution = VariableSubstitution.Over([Named("a", "1")], TimeProvider.System, new Random(7));

        // Unresolved placeholders are kept as written and listed in the order they appear.
        Assert.Equal("{{missing}}/1/{{other}}", substitution.Replace("{{missing}}/{{a}}/{{other}}"));
        Assert.Equal(["missing", "other"], substitution.Unresolved);
        Assert.NotNull(substitution.Refusal);
    }

    [Fact]
    public void A_dynamic_variable_is_generated_not_looked_up()
    {
        // A variable literally named $guid is given, yet the output must parse as a Guid, so the
        // value is generated.
        var substitution = VariableSubstitution.Over([Named("$guid", "not this")], TimeProvider.System, new Random(7));

        string value = substitution.Replace("{{$guid}}");

        Assert.True(Guid.TryParse(value, out _), value);
        Assert.Empty(substitution.Unresolved);
    }
}
