namespace SylaZa.Contracts.Transfer;

// What an export writes.
public enum CollectionExportFormat
{
    Collection = 0,
    CollectionAndEnvironments = 1,
}

// Why a collection could not be exported.
public enum CollectionExportRefusal
{
    NotFound = 0,
    SecretsUnread = 1,
}

// The document formats a collection may be imported from.
public enum CollectionImportFormat
{
    PostmanV20 = 0,
    PostmanV21 = 1,
    RenromexCollection = 2,
    RenromexArchive = 3,
    Swagger20 = 4,
    OpenApi30 = 5,
    OpenApi31 = 6,
    /// <summary>
    /// Numbered 7, after the OpenAPI formats, though by version it comes before V20 and V21.
    /// Reordering by version would change stored integers.
    /// </summary>
    PostmanV1 = 7,
    InsomniaV4 = 8,
    InsomniaV5 = 9,
    Har = 10,
}

// What an import could not carry over.
public enum CollectionImportOmissionKind
{
    Scripts = 0,
    Authentications = 1,
    ProtocolProfileBehaviors = 2,
    Examples = 3,
    RequestsWithoutAddress = 4,
    UnconvertedReferences = 5,
    CookieJars = 6,
    ApiSpecs = 7,
    UnitTests = 8,
    ProtoFiles = 9,
}

// Why a host could not answer a collection import source — a data
// answer, never a failure.
public enum CollectionImportRefusal
{
    NameRequired = 0,
    NameTooLong = 1,
    NotSaved = 2,
}

// Whether a source file may be read as a collection.
public enum CollectionReadingOutcome
{
    Read = 0,
    Unreadable = 1,
    NotACollection = 2,
    AnEnvironment = 3,

    // Appended; the numbers above stay as stored.
    TooLarge = 4,
}

// Why a remote import source document could not be taken.
public enum ImportSourceRefusalReason
{
    AddressRefused = 0,
    AuthRefused = 1,
    Status = 2,
    Failed = 3,
    TooLarge = 4,
    NotACollection = 5,
    /// <summary>
    /// NotACollection and AnEnvironment are 5 and 6 here but 2 and 3 in CollectionReadingOutcome;
    /// map by name.
    /// </summary>
    AnEnvironment = 6,

    // Appended; the numbers above stay as stored.
    RefusedUnsupportedScheme = 7,
}

// Why a document referenced from an imported one could not be read.
public enum ReferencedDocumentRefusalReason
{
    NotFound = 0,
    Denied = 1,
    OutsideTheFolder = 2,
    NotAllowed = 3,
    /// <summary>
    /// Status, Failed and TooLarge are 4, 5 and 6 here but 2, 3 and 4 in ImportSourceRefusalReason.
    /// </summary>
    Status = 4,
    Failed = 5,
    TooLarge = 6,
    TooMany = 7,
    NotADocument = 8,
    NotInTheDocument = 9,

    // Appended; the numbers above stay as stored.
    NotAFile = 10,
}

// What changed in a linked specification.
public enum SpecificationChangeKind
{
    Address = 0,
    Method = 1,
    QueryAdded = 2,
    QueryRemoved = 3,
    HeaderAdded = 4,
    HeaderRemoved = 5,
    PathParameterAdded = 6,
    PathParameterRemoved = 7,
    BodySchema = 8,
    Auth = 9,
}

// The outcome of comparing a collection with its linked specification.
public enum SpecificationComparisonOutcome
{
    /// <summary>
    /// Changes is zero, so a default value reports changes rather than UpToDate.
    /// </summary>
    Changes = 0,
    UpToDate = 1,
    NotLinked = 2,
    NotFound = 3,
    Unreadable = 4,
    NotASpecification = 5,
    Refused = 6,

    // Appended; the numbers above stay as stored.
    SendingCollectionUnavailable = 7,
}

// Why a collection could not be synchronised with its specification.
public enum SpecificationSyncRefusal
{
    /// <summary>
    /// NotFound is 0 here but 3 in SpecificationComparisonOutcome, and NotLinked is 1 here but 2
    /// there; map by name.
    /// </summary>
    NotFound = 0,
    NotLinked = 1,
    NotASpecification = 2,
    Refused = 3,
    NotSaved = 4,

    // Appended; the numbers above stay as stored.
    SettingsRejected = 5,
    Ambiguous = 6,
}
