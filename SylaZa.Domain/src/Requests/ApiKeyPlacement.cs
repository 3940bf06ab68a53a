namespace SylaZa.Domain.Requests;

/// <summary>Where an API key travels — a header of the record's own name, or a query parameter of it.</summary>
public enum ApiKeyPlacement { Header, Query }
