using SylaZa.Domain.Settings;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Connections.Tls;

namespace SylaZa.Ui.Components.Settings;

/// <summary>
/// Checks a draft and reports what the panel should show of it.
///
/// Takes the drafts and what's held rather than the panel.
/// </summary>
[NotCountedAsFeature]
internal sealed partial record ReviewSettings(
    NetworkDraft Network,
    NetworkSettings NetworkKept,
    IReadOnlyList<ClientCertificateRow> Certificates,
    IReadOnlyList<HostClientCertificate> CertificatesKept,
    bool Forgotten,
    ConnectionTls Authorities,
    ConnectionTls AuthoritiesKept) : IQuery<SettingsReview>;
