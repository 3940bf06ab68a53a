namespace Jalronor.Sdk.Application.Generated
{
    using Microsoft.Extensions.DependencyInjection;
    using SylaZa.Application.Collections;
    using SylaZa.Contracts.Collections;
    using SylaZa.Domain.Collections;
    using SylaZa.Application.CommandLine;
    using SylaZa.Application.Cookies;
    using SylaZa.Contracts.Cookies;
    using SylaZa.Application.Environments;
    using SylaZa.Contracts.Environments;
    using SylaZa.Application.Extraction;
    using SylaZa.Contracts.Extraction;
    using SylaZa.Application.GraphQl;
    using SylaZa.Contracts.GraphQl;
    using SylaZa.Application.History;
    using SylaZa.Contracts.History;
    using SylaZa.Application.Requests;
    using SylaZa.Contracts.Requests;
    using SylaZa.Application.Responses;
    using SylaZa.Contracts.Sending;
    using SylaZa.Application.Runs;
    using SylaZa.Contracts.Runs;
    using SylaZa.Application.Schemas;
    using SylaZa.Contracts.Schemas;
    using SylaZa.Application.Scripts;
    using SylaZa.Contracts.Scripts;
    using SylaZa.Application.Sending;
    using SylaZa.Application.Sessions;
    using SylaZa.Application.Settings;
    using Jalronor.Sdk.Desktop.Connections.Tls;
    using SylaZa.Application.Transfer;
    using SylaZa.Contracts.Transfer;
    using System.Collections.Generic;
    using Jalronor.Sdk.Desktop.Projects;
    using System.CodeDom.Compiler;
    using Jalronor.Sdk.Desktop.OAuth.Tokens;
    using Jalronor.Sdk.Application.DependencyInjection;
    using Jalronor.Sdk.Application.Handlers;
    using Jalronor.Sdk.Application.Pipeline;
    
    
    /// <summary>
    /// Supports use-case injection in .NET service collection
    /// </summary>
    [GeneratedCode("Jalronor.Sdk.Application.Generators", "1.0")]
    internal sealed class i : ApplicationHandlersAttribute
    {
        
        /// <summary>
        /// Register application use case handlers in .NET dependencies.
        /// </summary>
        /// <param name="services">Service collection</param>
        public override void Register(IServiceCollection services)
        {
            services.AddTransient(typeof(ICommandHandler<DuplicateCollection, NewCollectionAnswer>), typeof(SylaZa.Application.Collections.DuplicateCollectionHandler));
            services.AddTransient(typeof(IDomainEventHandler<SavedProjectRemoved>), typeof(SylaZa.Application.Collections.ForgetTheArrangementOfARemovedCollection));
            services.AddTransient(typeof(IDomainEventHandler<SavedProjectRemoved>), typeof(SylaZa.Application.Collections.ForgetTheContentOfARemovedCollection));
            services.AddTransient(typeof(IDomainEventHandler<SavedProjectRemoved>), typeof(SylaZa.Application.Collections.ForgetTheGraphQlSchemasOfARemovedCollection));
            services.AddTransient(typeof(IDomainEventHandler<SavedProjectRemoved>), typeof(SylaZa.Application.Collections.ForgetTheSessionOfARemovedCollection));
            services.AddTransient(typeof(IPipelineBehavior<AddSavedProject<CollectionDetails>, Unit>), typeof(SylaZa.Application.Collections.TellTheCollectionsChanged));
            services.AddTransient(typeof(IPipelineBehavior<RenameSavedProject<CollectionDetails>, ProjectOrganizeAnswer>), typeof(SylaZa.Application.Collections.TellTheCollectionsChanged));
            services.AddTransient(typeof(IPipelineBehavior<RecolorSavedProject<CollectionDetails>, ProjectOrganizeAnswer>), typeof(SylaZa.Application.Collections.TellTheCollectionsChanged));
            services.AddTransient(typeof(IPipelineBehavior<RemoveSavedProject<CollectionDetails>, Unit>), typeof(SylaZa.Application.Collections.TellTheCollectionsChanged));
            services.AddTransient(typeof(IPipelineBehavior<DuplicateCollection, NewCollectionAnswer>), typeof(SylaZa.Application.Collections.TellTheCollectionsChanged));
            services.AddTransient(typeof(IPipelineBehavior<ImportCollection, CollectionImportAnswer>), typeof(SylaZa.Application.Collections.TellTheCollectionsChanged));
            services.AddTransient(typeof(IDomainEventHandler<SavedProjectRemoved>), typeof(SylaZa.Application.Collections.TellTheWindowsOfARemovedCollection));
            services.AddTransient(typeof(IStreamQueryHandler<WatchSavedCollections, SavedCollectionsChanged>), typeof(SylaZa.Application.Collections.WatchSavedCollectionsHandler));
            services.AddTransient(typeof(IQueryHandler<GetCommandLine, CommandLineState>), typeof(SylaZa.Application.CommandLine.GetCommandLineHandler));
            services.AddTransient(typeof(ICommandHandler<InstallCommandLine, CommandLineInstallation>), typeof(SylaZa.Application.CommandLine.InstallCommandLineHandler));
            services.AddTransient(typeof(IDomainEventHandler<SavedProjectRemoved>), typeof(SylaZa.Application.Cookies.ForgetTheCookiesOfARemovedCollection));
            services.AddTransient(typeof(IQueryHandler<GetCookies, CollectionCookies>), typeof(SylaZa.Application.Cookies.GetCookiesHandler));
            services.AddTransient(typeof(ICommandHandler<LetGoOfTheCookieJar>), typeof(SylaZa.Application.Cookies.LetGoOfTheCookieJarHandler));
            services.AddTransient(typeof(ICommandHandler<SaveCookies, CookiesChangeAnswer>), typeof(SylaZa.Application.Cookies.SaveCookiesHandler));
            services.AddTransient(typeof(IQueryHandler<GetGlobalVariables, GlobalVariablesDraft>), typeof(SylaZa.Application.Environments.GetGlobalVariablesHandler));
            services.AddTransient(typeof(IQueryHandler<ListEnvironments, CollectionEnvironments>), typeof(SylaZa.Application.Environments.ListEnvironmentsHandler));
            services.AddTransient(typeof(ICommandHandler<SaveEnvironments, EnvironmentChangeAnswer>), typeof(SylaZa.Application.Environments.SaveEnvironmentsHandler));
            services.AddTransient(typeof(ICommandHandler<SaveGlobalVariables, EnvironmentChangeAnswer>), typeof(SylaZa.Application.Environments.SaveGlobalVariablesHandler));
            services.AddTransient(typeof(ICommandHandler<SelectEnvironment, EnvironmentChangeAnswer>), typeof(SylaZa.Application.Environments.SelectEnvironmentHandler));
            services.AddTransient(typeof(IQueryHandler<GetExtractionsSection, ExtractionsSection>), typeof(SylaZa.Application.Extraction.GetExtractionsSectionHandler));
            services.AddTransient(typeof(IQueryHandler<GetGraphQlSchema, GraphQlSchemaSummary>), typeof(SylaZa.Application.GraphQl.GetGraphQlSchemaHandler));
            services.AddTransient(typeof(ICommandHandler<ReleaseGraphQlSchema>), typeof(SylaZa.Application.GraphQl.ReleaseGraphQlSchemaHandler));
            services.AddTransient(typeof(IQueryHandler<SuggestGraphQl, GraphQlSuggestions>), typeof(SylaZa.Application.GraphQl.SuggestGraphQlHandler));
            services.AddTransient(typeof(IQueryHandler<SuggestGraphQlVariables, GraphQlSuggestions>), typeof(SylaZa.Application.GraphQl.SuggestGraphQlVariablesHandler));
            services.AddTransient(typeof(IQueryHandler<ValidateGraphQl, IReadOnlyList<GraphQlProblem>>), typeof(SylaZa.Application.GraphQl.ValidateGraphQlHandler));
            services.AddTransient(typeof(IDomainEventHandler<SavedProjectRemoved>), typeof(SylaZa.Application.History.ForgetTheHistoryOfARemovedCollection));
            services.AddTransient(typeof(IQueryHandler<GetSendHistory, SendHistory>), typeof(SylaZa.Application.History.GetSendHistoryHandler));
            services.AddTransient(typeof(IQueryHandler<GetSentEntry, SentEntry?>), typeof(SylaZa.Application.History.GetSentEntryHandler));
            services.AddTransient(typeof(ICommandHandler<RestoreFromHistory, TreeChangeAnswer>), typeof(SylaZa.Application.History.RestoreFromHistoryHandler));
            services.AddTransient(typeof(IQueryHandler<CheckScopeVariables, IReadOnlyList<ScopeVariableRefusal?>>), typeof(SylaZa.Application.Requests.CheckScopeVariablesHandler));
            services.AddTransient(typeof(ICommandHandler<CreateFolder, TreeChangeAnswer>), typeof(SylaZa.Application.Requests.CreateFolderHandler));
            services.AddTransient(typeof(ICommandHandler<CreateRequest, TreeChangeAnswer>), typeof(SylaZa.Application.Requests.CreateRequestHandler));
            services.AddTransient(typeof(ICommandHandler<DuplicateTreeItem, TreeChangeAnswer>), typeof(SylaZa.Application.Requests.DuplicateTreeItemHandler));
            services.AddTransient(typeof(ICommandHandler<EditScopeSettings, TreeChangeAnswer>), typeof(SylaZa.Application.Requests.EditScopeSettingsHandler));
            services.AddTransient(typeof(IQueryHandler<FormatJsonBody, string>), typeof(SylaZa.Application.Requests.FormatJsonBodyHandler));
            services.AddTransient(typeof(IQueryHandler<GetAddressOfParameters, string>), typeof(SylaZa.Application.Requests.GetAddressOfParametersHandler));
            services.AddTransient(typeof(IQueryHandler<GetCollectionTree, CollectionTree>), typeof(SylaZa.Application.Requests.GetCollectionTreeHandler));
            services.AddTransient(typeof(IQueryHandler<GetHeadersSection, HeadersSection>), typeof(SylaZa.Application.Requests.GetHeadersSectionHandler));
            services.AddTransient(typeof(IQueryHandler<GetInheritedAuth, InheritedAuthRow>), typeof(SylaZa.Application.Requests.GetInheritedAuthHandler));
            services.AddTransient(typeof(IQueryHandler<GetInheritedHeaders, IReadOnlyList<InheritedHeaderRow>>), typeof(SylaZa.Application.Requests.GetInheritedHeadersHandler));
            services.AddTransient(typeof(IQueryHandler<GetParametersOfAddress, IReadOnlyList<RequestRow>>), typeof(SylaZa.Application.Requests.GetParametersOfAddressHandler));
            services.AddTransient(typeof(IQueryHandler<GetParametersSection, ParametersSection>), typeof(SylaZa.Application.Requests.GetParametersSectionHandler));
            services.AddTransient(typeof(IQueryHandler<GetRequest, RequestAnswer>), typeof(SylaZa.Application.Requests.GetRequestHandler));
            services.AddTransient(typeof(IQueryHandler<GetRequestTokenSlot, OAuthTokenSlot>), typeof(SylaZa.Application.Requests.GetRequestTokenSlotHandler));
            services.AddTransient(typeof(IQueryHandler<GetScopeSettings, ScopeSettingsAnswer>), typeof(SylaZa.Application.Requests.GetScopeSettingsHandler));
            services.AddTransient(typeof(IQueryHandler<GetScopeSettingsValidity, ScopeSettingsValidity>), typeof(SylaZa.Application.Requests.GetScopeSettingsValidityHandler));
            services.AddTransient(typeof(IQueryHandler<GetTreeBranch, TreeBranch>), typeof(SylaZa.Application.Requests.GetTreeBranchHandler));
            services.AddTransient(typeof(ICommandHandler<MoveTreeItem, TreeChangeAnswer>), typeof(SylaZa.Application.Requests.MoveTreeItemHandler));
            services.AddTransient(typeof(ICommandHandler<PasteTreeItems, TreeChangeAnswer>), typeof(SylaZa.Application.Requests.PasteTreeItemsHandler));
            services.AddTransient(typeof(IQueryHandler<ReadJsonBody, JsonBodyReading>), typeof(SylaZa.Application.Requests.ReadJsonBodyHandler));
            services.AddTransient(typeof(ICommandHandler<RemoveFolder, TreeChangeAnswer>), typeof(SylaZa.Application.Requests.RemoveFolderHandler));
            services.AddTransient(typeof(ICommandHandler<RemoveRequest, TreeChangeAnswer>), typeof(SylaZa.Application.Requests.RemoveRequestHandler));
            services.AddTransient(typeof(ICommandHandler<RenameFolder, TreeChangeAnswer>), typeof(SylaZa.Application.Requests.RenameFolderHandler));
            services.AddTransient(typeof(ICommandHandler<RenameRequest, TreeChangeAnswer>), typeof(SylaZa.Application.Requests.RenameRequestHandler));
            services.AddTransient(typeof(ICommandHandler<SaveRequest, TreeChangeAnswer>), typeof(SylaZa.Application.Requests.SaveRequestHandler));
            services.AddTransient(typeof(IQueryHandler<SearchCollectionTree, TreeSearch>), typeof(SylaZa.Application.Requests.SearchCollectionTreeHandler));
            services.AddTransient(typeof(IDomainEventHandler<SavedProjectRemoved>), typeof(SylaZa.Application.Responses.ForgetTheResponsesOfARemovedCollection));
            services.AddTransient(typeof(IQueryHandler<GetHtmlPreviewDocument, HtmlPreviewDocument>), typeof(SylaZa.Application.Responses.GetHtmlPreviewDocumentHandler));
            services.AddTransient(typeof(IQueryHandler<GetKeptResponse, KeptAnswer?>), typeof(SylaZa.Application.Responses.GetKeptResponseHandler));
            services.AddTransient(typeof(IQueryHandler<GetResponseBodyPage, ResponseBodyPage>), typeof(SylaZa.Application.Responses.GetResponseBodyPageHandler));
            services.AddTransient(typeof(IQueryHandler<GetResponseImage, ResponseImage>), typeof(SylaZa.Application.Responses.GetResponseImageHandler));
            services.AddTransient(typeof(IQueryHandler<GetVisualizationDocument, byte[]>), typeof(SylaZa.Application.Responses.GetVisualizationDocumentHandler));
            services.AddTransient(typeof(IQueryHandler<SaveResponseBody, ResponseBodyFile?>), typeof(SylaZa.Application.Responses.SaveResponseBodyHandler));
            services.AddTransient(typeof(IQueryHandler<ExportRunReport>), typeof(SylaZa.Application.Runs.ExportRunReportHandler));
            services.AddTransient(typeof(ICommandHandler<ForgetRun>), typeof(SylaZa.Application.Runs.ForgetRunHandler));
            services.AddTransient(typeof(IDomainEventHandler<SavedProjectRemoved>), typeof(SylaZa.Application.Runs.ForgetTheSchedulesOfARemovedCollection));
            services.AddTransient(typeof(IQueryHandler<GetRunStep, RunStepResult>), typeof(SylaZa.Application.Runs.GetRunStepHandler));
            services.AddTransient(typeof(IQueryHandler<GetRunSteps, IReadOnlyList<RunStepResult>>), typeof(SylaZa.Application.Runs.GetRunStepsHandler));
            services.AddTransient(typeof(IQueryHandler<ListRunSchedules, IReadOnlyList<RunScheduleSummary>>), typeof(SylaZa.Application.Runs.ListRunSchedulesHandler));
            services.AddTransient(typeof(IQueryHandler<ListScheduledRuns, ScheduledRunsPage>), typeof(SylaZa.Application.Runs.ListScheduledRunsHandler));
            services.AddTransient(typeof(IQueryHandler<OpenScheduledRunReport, OpenedRunReport?>), typeof(SylaZa.Application.Runs.OpenScheduledRunReportHandler));
            services.AddTransient(typeof(IQueryHandler<PreviewIterationData, IterationDataPreview>), typeof(SylaZa.Application.Runs.PreviewIterationDataHandler));
            services.AddTransient(typeof(IQueryHandler<ReadScheduledRunReport, ScheduledRunReport>), typeof(SylaZa.Application.Runs.ReadScheduledRunReportHandler));
            services.AddTransient(typeof(IStreamCommandHandler<RunCollection, RunProgress>), typeof(SylaZa.Application.Runs.RunCollectionHandler));
            services.AddTransient(typeof(ICommandHandler<RunScheduleNow>), typeof(SylaZa.Application.Runs.RunScheduleNowHandler));
            services.AddTransient(typeof(ICommandHandler<ScheduleRuns, ScheduleRunsAnswer>), typeof(SylaZa.Application.Runs.ScheduleRunsHandler));
            services.AddTransient(typeof(ICommandHandler<SeeScheduledRuns>), typeof(SylaZa.Application.Runs.SeeScheduledRunsHandler));
            services.AddTransient(typeof(IStreamQueryHandler<WatchRunSchedules, RunSchedulesChanged>), typeof(SylaZa.Application.Runs.WatchRunSchedulesHandler));
            services.AddTransient(typeof(IStreamQueryHandler<WatchScheduledRunsEnded, ScheduledRunEnded>), typeof(SylaZa.Application.Runs.WatchScheduledRunsEndedHandler));
            services.AddTransient(typeof(IQueryHandler<SuggestProperties, BodySuggestions>), typeof(SylaZa.Application.Schemas.SuggestPropertiesHandler));
            services.AddTransient(typeof(IQueryHandler<ValidateBody, IReadOnlyList<BodyDiagnostic>>), typeof(SylaZa.Application.Schemas.ValidateBodyHandler));
            services.AddTransient(typeof(IQueryHandler<CompleteScript, ScriptCompletion?>), typeof(SylaZa.Application.Scripts.CompleteScriptHandler));
            services.AddTransient(typeof(IQueryHandler<FindVariables, IReadOnlyList<VariableFound>>), typeof(SylaZa.Application.Sending.FindVariablesHandler));
            services.AddTransient(typeof(IQueryHandler<GetOAuthClient, OAuthClientAnswer>), typeof(SylaZa.Application.Sending.GetOAuthClientHandler));
            services.AddTransient(typeof(IQueryHandler<GetVariablesInScope, VariablesInScope>), typeof(SylaZa.Application.Sending.GetVariablesInScopeHandler));
            services.AddTransient(typeof(IQueryHandler<GetVariablesInScopes, VariablesInScopes>), typeof(SylaZa.Application.Sending.GetVariablesInScopesHandler));
            services.AddTransient(typeof(ICommandHandler<IntrospectGraphQlSchema, IntrospectionAnswer>), typeof(SylaZa.Application.Sending.IntrospectGraphQlSchemaHandler));
            services.AddTransient(typeof(ICommandHandler<SendRequest, SendAnswer>), typeof(SylaZa.Application.Sending.SendRequestHandler));
            services.AddTransient(typeof(ICommandHandler<KeepWindowPlace>), typeof(SylaZa.Application.Sessions.KeepWindowPlaceHandler));
            services.AddTransient(typeof(IQueryHandler<CheckClientCertificate, TlsReadingRefusal>), typeof(SylaZa.Application.Settings.CheckClientCertificateHandler));
            services.AddTransient(typeof(IQueryHandler<IsProxyPasswordKept, bool>), typeof(SylaZa.Application.Settings.IsProxyPasswordKeptHandler));
            services.AddTransient(typeof(ICommandHandler<KeepClientCertificatePasswords>), typeof(SylaZa.Application.Settings.KeepClientCertificatePasswordsHandler));
            services.AddTransient(typeof(ICommandHandler<KeepProxyPassword>), typeof(SylaZa.Application.Settings.KeepProxyPasswordHandler));
            services.AddTransient(typeof(IQueryHandler<ReadCertificateAuthorities, TlsMaterialReading<IReadOnlyList<TlsAuthority>>>), typeof(SylaZa.Application.Settings.ReadCertificateAuthoritiesHandler));
            services.AddTransient(typeof(ICommandHandler<ApplySpecificationChanges, SpecificationSyncAnswer>), typeof(SylaZa.Application.Transfer.ApplySpecificationChangesHandler));
            services.AddTransient(typeof(IQueryHandler<BuildCurlCommand, CurlCommand>), typeof(SylaZa.Application.Transfer.BuildCurlCommandHandler));
            services.AddTransient(typeof(IQueryHandler<CompareWithSpecification, SpecificationComparison>), typeof(SylaZa.Application.Transfer.CompareWithSpecificationHandler));
            services.AddTransient(typeof(IQueryHandler<ExportCollection, CollectionExportAnswer>), typeof(SylaZa.Application.Transfer.ExportCollectionHandler));
            services.AddTransient(typeof(IQueryHandler<ExportEnvironment, EnvironmentExport>), typeof(SylaZa.Application.Transfer.ExportEnvironmentHandler));
            services.AddTransient(typeof(IQueryHandler<FetchImportSource, ImportSourceReading>), typeof(SylaZa.Application.Transfer.FetchImportSourceHandler));
            services.AddTransient(typeof(IQueryHandler<GetSpecificationSource, SpecificationSourceSummary?>), typeof(SylaZa.Application.Transfer.GetSpecificationSourceHandler));
            services.AddTransient(typeof(ICommandHandler<ImportCollection, CollectionImportAnswer>), typeof(SylaZa.Application.Transfer.ImportCollectionHandler));
            services.AddTransient(typeof(IQueryHandler<ImportEnvironment, EnvironmentImport>), typeof(SylaZa.Application.Transfer.ImportEnvironmentHandler));
            services.AddTransient(typeof(ICommandHandler<LinkSpecification, SpecificationSyncAnswer>), typeof(SylaZa.Application.Transfer.LinkSpecificationHandler));
            services.AddTransient(typeof(IQueryHandler<ReadCollectionFile, CollectionFileReading>), typeof(SylaZa.Application.Transfer.ReadCollectionFileHandler));
            services.AddTransient(typeof(IQueryHandler<ReadCurlCommand, CurlImport>), typeof(SylaZa.Application.Transfer.ReadCurlCommandHandler));
        }
    }
}
