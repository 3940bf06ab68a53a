/*
 * Draws the collection tab and derives updated copies of its open tabs. The static helpers take an
 * OpenRequest or RequestDraft and return a changed copy through with-expressions. The drawing
 * methods write into a RenderTreeBuilder using fixed sequence numbers. ShowTheEmptyCollection
 * first takes the editor split and the splash arrangement. Only when a session is open does it
 * draw the restore banner and then either the editor area over _workspace or a no-request message,
 * recording in _drawnEmpty which one was drawn. RunRequestTarget gathers the items of a folder or
 * of the whole collection, lays them out as run requests and stores the result in _runAsked.
 */
using ProjectIcon = SylaZa.Ui.Primitives.Feedback.ProjectIcon;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Contracts.Sessions;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Runs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
/// One collection opened in its own tab, with its requests in a tree.
/// </summary>
public sealed partial class CollectionScreen : ComponentBase, IAsyncDisposable
{
	private static OpenRequest WithoutPreview(OpenRequest request)
		=> request with { Preview = null };

	private static OpenRequest AskingForTheAuth(OpenRequest tab)
		=> tab with { SectionAsked = new ScopeSectionAsk { Section = "auth" } };

	private static OpenRequest WithTheAuthRefused(OpenRequest request)
		=> request with { AuthRefused = true };

	private static OpenRequest SendingStarted(OpenRequest request)
		=> request with { Sending = true, Refusal = null };

	private static OpenRequest SendingEnded(OpenRequest request)
		=> request with { Sending = false };

	private static OpenRequest RefusingTheAuth(OpenRequest request)
		=> request with { AuthRefused = true };

	private static OpenRequest NotFromHistory(OpenRequest request)
		=> request with { FromHistory = null };

	/// <summary>
	/// The new URL goes through Edited, and Refusal is cleared so a refusal from an earlier send
	/// does not stay against the changed URL.
	/// </summary>
	private static OpenRequest WithUrl(OpenRequest request, string url)
		=> request.Edited(request.Draft with { Url = url }) with { Refusal = null };

	/// <summary>
	/// Same steps as WithUrl, but for the parameter rows.
	/// </summary>
	private static OpenRequest WithParameters(OpenRequest request, IReadOnlyList<RequestRow> parameters)
		=> request.Edited(request.Draft with { Parameters = parameters }) with { Refusal = null };

	/// <summary>
	/// SavedAs is given the changes recorded on the snapshot taken when saving began, not on the
	/// current tab, and AuthRefused is reset once the save lands.
	/// </summary>
	private static OpenRequest SavedFrom(OpenRequest request, OpenRequest saving, RequestDraft saved)
		=> request.SavedAs(saved, saving.Changes) with { AuthRefused = false };

	private static OpenRequest Renamed(OpenRequest request, TreePlace renamed)
		=> request with { Title = renamed.Name };

	/// <summary>
	/// A refused answer only sets Refusal and keeps the previous Answer. Otherwise the answer is
	/// stored and AssertionsSent counts the assertions of the draft as it was at send time; for
	/// example 3 stays 3 even if a fourth was added since. ReceivedAt and FromHistory are cleared,
	/// so the tab no longer counts as shown from history.
	/// </summary>
	private static OpenRequest Answered(OpenRequest request, OpenRequest sending, SendAnswer answer)
		=> answer.Refusal is { } refusal
			? request with { Refusal = refusal }
			: request with { Answer = answer, AssertionsSent = sending.Draft.Assertions.Count, ReceivedAt = null, FromHistory = null };

	private static OpenRequest WithInherited(OpenRequest tab, IReadOnlyList<InheritedHeaderRow> inherited, InheritedAuthRow inheritedAuth)
		=> tab with { Inherited = inherited, InheritedAuth = inheritedAuth };

	private static OpenRequest ShownAsFromHistory(OpenRequest request, ShownFromHistory shown)
		=> request with { FromHistory = shown };

	private static OpenRequest WithMarks(OpenRequest tab, TextMarks marks)
		=> tab with { Marks = marks };

	/// <summary>
	/// Copies only the request-defining fields from imported; every other property of draft keeps
	/// its value.
	/// </summary>
	private static RequestDraft WithImported(RequestDraft draft, RequestDraft imported)
		=> draft with
		{
			Method = imported.Method,
			Url = imported.Url,
			Parameters = imported.Parameters,
			Headers = imported.Headers,
			Body = imported.Body,
			Auth = imported.Auth
		};

	/// <summary>
	/// Only collection tabs take the new summary and its name as their title; any other kind of tab
	/// is returned unchanged.
	/// </summary>
	private static OpenRequest WithCollection(OpenRequest tab, CollectionSummary open)
		=> tab.Kind != RenromexTabKind.Collection ? tab : tab with { Collection = open, Title = open.Name };

	private static OpenRequest WithPreview(OpenRequest request, bool preview)
		=> request with { Preview = preview };

	private static bool IsRemoved(OpenRequest tab, HashSet<Guid> removed)
		=> removed.Contains(tab.Id);

	/// <summary>
	/// A tab with unsaved edits keeps its Draft and gets SpecificationChanged set, so the edits
	/// survive the new saved version. An unmodified tab has both Saved and Draft replaced and the
	/// flag cleared.
	/// </summary>
	private static OpenRequest WithSaved(OpenRequest tab, RequestDraft saved)
		=> tab.Modified
			? tab with { Saved = saved, SpecificationChanged = true }
			: tab with { Saved = saved, Draft = saved, SpecificationChanged = false };

	private static ScheduleEnvironment ScheduleEnvironmentOf(EnvironmentDraft environment) => new(environment.Id, environment.Name);

	/// <summary>Project icon of a collection.</summary>
	private static RenderFragment Logo(CollectionSummary collection) => builder =>
	{
		builder.OpenComponent<ProjectIcon>(0);
		builder.AddComponentParameter(1, nameof(ProjectIcon.Initials), collection.Initials);
		builder.AddComponentParameter(2, nameof(ProjectIcon.Color), IdentityColors.ToProjectColor(collection.Color));
		builder.CloseComponent();
	};

	private void ShowTheToolbar(RenderTreeBuilder builder)
	{
		builder.OpenComponent<CollectionToolbar>(21);
		builder.AddComponentParameter(22, nameof(CollectionToolbar.Owner), this);
		builder.CloseComponent();
	}

	private RenderFragment StatusBarOf(IReadOnlyList<StatusBarEntry> path) => builder =>
	{
		builder.OpenComponent<StatusBar>(67);
		builder.AddComponentParameter(68, nameof(StatusBar.Label), Text["Collection_StatusBar_Label"].Value);
		builder.AddComponentParameter(69, nameof(StatusBar.Breadcrumb), path);
		builder.CloseComponent();
	};

	private void ShowTheRestoreBanner(RenderTreeBuilder builder)
	{
		// A count of zero or below means no tab failed to reopen, so no banner is drawn.
		if (_notReopened <= 0)
		{
			return;
		}

		// Picks the singular or plural resource key. A count of 1 uses the One key; 4 uses the
		// Many key, with 4 passed as the format argument.
		var message = _notReopened == 1 ? "Collection_NotReopened_One" : "Collection_NotReopened_Many";

		builder.OpenElement(27, "div");
		builder.AddAttribute(28, "class", "collection-restore-banner");
		builder.AddAttribute(29, "data-state", "not-reopened");
		builder.AddAttribute(30, "data-message", message);
		builder.AddAttribute(31, "data-count", _notReopened);
		builder.OpenComponent<Banner>(33);
		builder.AddComponentParameter(34, nameof(Banner.Kind), BannerKind.Info);
		builder.AddComponentParameter(35, nameof(Banner.Text), Text[message, _notReopened].Value);
		// Closing the banner sets the count to zero, so the next render stops at the guard above.
		builder.AddComponentParameter(36, nameof(Banner.OnClose), EventCallback.Factory.Create(this, () => { _notReopened = 0; }));
		builder.CloseComponent();
		builder.CloseElement();
	}

	private void ShowTheEmptyCollection(RenderTreeBuilder builder, string scope, WindowArrangement arrangement)
	{
		// These run before the session check, so the split and arrangement are taken even when
		// nothing is drawn.
		TakeTheEditorSplit(scope, arrangement);
		TakeInTheArrangementForTheSplash();

		if (Session.Open is null)
		{
			return;
		}

		builder.OpenElement(24, "div");
		builder.AddAttribute(25, "class", "collection-centre-column");
		{
			ShowTheRestoreBanner(builder);

			// Remembers whether the empty state or the editor was drawn in this render.
			_drawnEmpty = _workspace.IsEmpty;
			if (!_workspace.IsEmpty)
			{
				builder.OpenElement(37, "div");
				builder.AddAttribute(38, "class", "collection-editor");
				builder.AddAttribute(39, "data-state", "editor");
				builder.OpenComponent<EditorArea<OpenRequest>>(41);
				builder.AddComponentParameter(42, nameof(EditorArea<OpenRequest>.Workspace), _workspace);
				builder.AddComponentParameter(43, nameof(EditorArea<OpenRequest>.Panel), TabPanel);
				// AddComponentParameter takes an object, so each method group is cast to the exact
				// delegate type that the parameter expects.
				builder.AddComponentParameter(44, nameof(EditorArea<OpenRequest>.CanClose), (Func<IReadOnlyList<OpenRequest>, Task<bool>>)CanCloseAsync);
				builder.AddComponentParameter(45, nameof(EditorArea<OpenRequest>.Before), (Func<OpenRequest, RenderFragment?>)BeforeTheName);
				builder.AddComponentParameter(46, nameof(EditorArea<OpenRequest>.TabLines), (Func<OpenRequest, IReadOnlyList<PopupCell>?>)TabLinesOf);
				// Choosing a line in a tab's popup arrives as the tab and the chosen line, and
				// ChooseTabLineAsync handles it.
				builder.AddComponentParameter(47, nameof(EditorArea<OpenRequest>.OnTabLine), EventCallback.Factory.Create<(OpenRequest Tab, string Line)>(this, ChooseTabLineAsync));
				builder.AddComponentParameter(48, nameof(EditorArea<OpenRequest>.CloseOnMiddleButton), true);
				builder.CloseComponent();
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(49, "div");
				builder.AddAttribute(50, "class", "collection-centre");
				builder.AddAttribute(51, "data-state", "no-request");
				builder.OpenElement(53, "h1");
				builder.AddAttribute(54, "class", "collection-empty-title");
				builder.AddAttribute(55, "data-message", "Collection_NoRequest_Title");
				builder.AddContent(57, Text["Collection_NoRequest_Title"].Value);
				builder.CloseElement();
				// Adds literal whitespace between the title and the hint.
				builder.AddMarkupContent(58, "\r\n                        ");
				builder.OpenComponent<Hint>(59);
				builder.AddComponentParameter(60, "data-message", "Collection_NoRequest_Hint");
				builder.AddComponentParameter(61, nameof(Hint.Text), Text["Collection_NoRequest_Hint"].Value);
				builder.CloseComponent();
				builder.CloseElement();
			}
		}
		builder.CloseElement();
	}

	internal sealed partial record Syncing;

	internal sealed record ChoosingWhere(Guid Collection, string Name);

	/// <summary>
	/// Lays out the requests to run, from the given folder or, without one, from the whole collection.
	/// </summary>
	/// <param name="folder">The folder to run, or null for the collection.</param>
	private async Task RunRequestTarget(TreePlace? folder)
	{
		// With no folder and no collection name, the run has nothing to be named after, so
		// _runAsked is left as it was.
		if (folder is null && NameOfTheCollection is null)
		{
			return;
		}

		// A null folder id asks for the items of the whole collection.
		var items = await ItemsOfAsync(folder?.Id);
		var requests = await Dispatcher.QueryAsync(new LayOutRunRequests(items));
		if (folder is null)
		{
			// The name is read again after the awaits. If it has become null by then, _runAsked is
			// cleared instead of set.
			var name = NameOfTheCollection;
			_runAsked = name is null
				? null
				: new RunAsked { Folder = null, Name = name, Items = items, Requests = requests };
		}
		else
		{
			// A folder run is keyed and titled by the folder itself.
			_runAsked = new RunAsked { Folder = folder.Id, Name = folder.Name, Items = items, Requests = requests };
		}
	}
}
