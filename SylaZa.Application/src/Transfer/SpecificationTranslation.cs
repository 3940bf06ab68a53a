/*
 * Maps the transfer contract's import formats to the domain's specification formats and back, and
 * reads an imported collection into domain terms: where it came from, its base URL, its servers
 * and its requests. Requests are gathered by a recursive walk of the folders. The diff overload of
 * ToContract turns added, changed and removed rows into contract rows, looking up the names of
 * changed and removed requests by id in the collection content. All methods are static and share
 * no state.
 */
using Jalronor.Sdk.Domain;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Transfer;

namespace SylaZa.Application.Transfer;

// OpenAPI and Postman between the transfer contract and the transfer language.
internal static class SpecificationTranslation {
  public static bool IsASpecification(CollectionImportFormat format) {
    return format is CollectionImportFormat.OpenApi30 or CollectionImportFormat.OpenApi31
      or CollectionImportFormat.Swagger20;
  }

  public static SpecificationFormat ToDomain(CollectionImportFormat format) {
    return format switch {
      CollectionImportFormat.OpenApi30 => SpecificationFormat.OpenApi30,
      CollectionImportFormat.OpenApi31 => SpecificationFormat.OpenApi31,
      CollectionImportFormat.Swagger20 => SpecificationFormat.Swagger20,
      _ => throw new ArgumentOutOfRangeException(nameof(format), format, "The format is not the one of a specification."),
    };
  }

  /// <summary>
  /// Any domain format other than the two OpenAPI ones becomes Swagger20 in the summary.
  /// </summary>
  public static SpecificationSourceSummary ToContract(SpecificationSource source) {
    return new SpecificationSourceSummary {
      Location = source.Location,
      IsAddress = source.Origin == SpecificationOrigin.Address,
      Format = source.Format switch {
        SpecificationFormat.OpenApi30 => CollectionImportFormat.OpenApi30,
        SpecificationFormat.OpenApi31 => CollectionImportFormat.OpenApi31,
        _ => CollectionImportFormat.Swagger20,
      },
      SyncedAt = source.SyncedAt,
    };
  }

  // Where the specification was read from, as the domain origin and location,
  // or null when it came from neither an address nor a file.
  public static (SpecificationOrigin Origin, string Location)? OriginOf(ImportedCollection read) {
    // An address takes precedence over a file when the collection has both.
    if (read.Source is { } address) {
      return (SpecificationOrigin.Address, address);
    }

    if (read.File is { } file) {
      return (SpecificationOrigin.File, file);
    }

    return null;
  }

  // The host of the specification, as `baseUrl` in the collection variables, or
  // null when the specification declared none at all.
  public static string? BaseUrlOf(ImportedCollection read) {
    // Takes the first collection variable named exactly baseUrl and treats an empty value as none,
    // so baseUrl = "" gives null.
    var baseUrl = read.Collection.Settings.Variables
      .FirstOrDefault(variable => variable.Name == "baseUrl")?.Value;
    return baseUrl is { Length: > 0 } ? baseUrl : null;
  }

  // The hosts the specification existed under: the collection's own `baseUrl`
  // and every `baseUrl` of the exported environments.
  public static IReadOnlyList<string> ServersOf(ImportedCollection read) {
    var hosts = new List<string>();
    hosts.AddRange(
      read.Environments
        .SelectMany(environment => environment.Variables)
        .Where(variable => variable.Key == "baseUrl")
        .Select(variable => variable.Value)
        .Prepend(BaseUrlOf(read))
        .OfType<string>()
        .Where(url => url.Length > 0)
        .Distinct(StringComparer.Ordinal));
    return hosts;
  }

  public static IReadOnlyList<SpecifiedRequest> RequestsOf(ImportedCollection read) {
    var requests = new List<SpecifiedRequest>();
    // The walk starts at the top level with no folder.
    Add(requests, read.Collection.Items, null);
    return requests;
  }

  public static (
    IReadOnlyList<SpecificationChange> Added,
    IReadOnlyList<SpecificationChange> Changed,
    IReadOnlyList<SpecificationChange> Removed
  ) ToContract(SpecificationDiff diff, CollectionContent content) {
    // The names the requests of the collection carry, by id, for the changed
    // and removed rows.
    var names = new Dictionary<RequestId, string>(content.Requests.Count);
    // For a repeated id, TryAdd keeps the first name instead of throwing.
    foreach (var request in content.Requests) {
      names.TryAdd(request.Id, request.Name);
    }

    // A changed or removed request whose id is missing from the content gets an empty name. Detail
    // kinds are matched by member name through Enum.Parse, so a kind with no contract member of
    // the same name throws.
    return (
      diff.Added.Select(added => new SpecificationChange {
        Key = added.Key,
        Name = added.Name,
        Method = added.Method.Name,
        Url = added.Url,
        Folder = added.Folder,
      }).ToList(),
      diff.Changed.Select(changed => new SpecificationChange {
        Key = changed.After.Key,
        Name = names.GetValueOrDefault(changed.Request, string.Empty),
        Method = changed.After.Method.Name,
        Url = changed.After.Url,
        RequestId = changed.Request.Value,
        Details = changed.Details.Select(detail => new SpecificationChangeDetail {
          Kind = Enum.Parse<SpecificationChangeKind>(detail.Kind.ToString()),
          Name = detail.Name,
          Before = detail.Before,
          After = detail.After,
        }).ToList(),
      }).ToList(),
      diff.Removed.Select(removed => new SpecificationChange {
        Key = removed.Before.Key,
        Name = names.GetValueOrDefault(removed.Request, string.Empty),
        Method = removed.Before.Method,
        Url = removed.Before.Url,
        RequestId = removed.Request.Value,
      }).ToList());
  }

  static void Add(List<SpecifiedRequest> requests, IReadOnlyList<CollectionFileItem> items, string? folder) {
    foreach (var item in items) {
      switch (item) {
        // Once a folder is set, deeper folders keep it, so a request nested two folders down is
        // filed under the outer folder. A folder whose trimmed name is empty passes null, which
        // lets the next folder down supply the name.
        case CollectionFileFolder f: Add(requests, f.Items, folder ?? Named(f.Name, Folder.MaximumNameLength)); break;
        // Requests without an Operation are skipped, and so is any request whose method does not
        // translate. The translation error is discarded.
        case CollectionFileRequest { Operation: { } operation, Request: var r }: {
          if (!MethodTranslation.TryToDomain(r.Method, out var method, out Error refused)) {
            continue;
          }

          // The name falls back from the trimmed request name, to "METHOD url", to "-". Headers
          // with an empty name are kept, and so are the ones HeaderName.IsWritable accepts.
          requests.Add(new SpecifiedRequest {
            Key = operation, Folder = folder, Name = Named(r.Name, ApiRequest.MaximumNameLength) ?? Named($"{method.Name} {r.Url}", ApiRequest.MaximumNameLength) ?? "-",
            Method = method, Url = r.Url, Parameters = RowTranslation.ToDomain(r.Parameters),
            Headers = RowTranslation.ToDomain(r.Headers.Where(header => header.Name.Length == 0 || HeaderName.IsWritable(header.Name))),
            Body = BodyTranslation.ToDomain(r.Body), Auth = AuthTranslation.ToDomain(r.Auth.Chosen, false),
            Assertions = SylaZa.Application.Assertions.AssertionTranslation.ToDomain(r.Assertions),
            PathValues = PathValueTranslation.ToDomain(r.PathValues), BodySchema = r.BodySchema,
          });
          break;
        }
      }
    }
  }

  static string? Named(string name, int length) {
    // Trims the name, passes it through ImportedContent.Fitted with the length limit, and returns
    // null when the result is empty.
    return ImportedContent.Fitted(name.Trim(), length) is { Length: > 0 } fitted ? fitted : null;
  }
}
