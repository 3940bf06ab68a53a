/*
 * Renders a gallery of sample compositions as a Blazor component, with all state held in instance
 * fields. BuildRenderTree emits ten titled sections through Group, and each section's fragment
 * reads those fields when it renders. The event callbacks only assign fields; because each
 * callback is created with this component as its receiver, the component renders again after the
 * handler runs. Sample data (collections, tree items, environments, responses) is built on first
 * access and cached. Every change to the editor tabs goes through LayOutTheTabs, which rebuilds
 * the tab bar's snapshot. OnInitialized seeds the open collection, the notifications, the tabs and
 * the tree rows before the first render.
 */
using System.Collections.Immutable;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using TreeItem = Jalronor.Sdk.Ui.Components.Trees.TreeItem;
using SylaZa.Contracts.Sending;
using SylaZa.Ui.Components.Collections;
using SylaZa.Ui.Components.Environments;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Responses;
using SylaZa.Ui.Screens.Collection;
using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using SylaZa.Ui.Primitives.Navigation;
using MainToolbar = SylaZa.Ui.Components.Shell.MainToolbar;
using Jalronor.Sdk.Ui.Primitives.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Screens.Components;

/// <summary>
/// The samples a developer or project agent needs in order to make a new screen's page agree
/// with the screens already shown: how a collection opens, what a tree's branches look like,
/// where a confirmation sits, how a form is laid out, what a missing response says, how a
/// table of headers is built, what the editor looks like, how tabs change, how an environment
/// is picked, which banner appears for which state, and how a notification, a menu and an
/// alert behave. Each is composed of the same primitives as the workspace, taking its data as
/// parameters, held in memory only, so a screen copies the composition it wants and supplies
/// its own data. Nothing here calls a service.
/// </summary>
public class ComponentSamples : ComponentBase
{
    // The keys of the menu's lines, the tree's nodes and the notifications; what is displayed
    // is read from the localized texts.
    private const string RenameLine = "rename";

    /// <summary>
    /// Tree node keys. All nine are distinct, so a key names exactly one node in the selected key
    /// and the expanded set handed back by the tree.
    /// </summary>
    private const string OrdersNode = "orders";
    private const string ItemsNode = "items";
    private const string ListNode = "list";
    private const string CreateNode = "create";
    private const string ReplaceNode = "replace";
    private const string ChangeNode = "change";
    private const string RemoveNode = "remove";
    private const string CheckNode = "check";
    private const string OptionsNode = "options";
    /// <summary>
    /// Shares its text with RemoveNode, but menu lines and tree nodes are never mixed in one list,
    /// so the two cannot be confused.
    /// </summary>
    private const string RemoveLine = "remove";
    /// <summary>
    /// Notification keys. CloseTheNotification removes the item whose key the stack reports, so
    /// each key must stay unique within the shown list.
    /// </summary>
    private const string ErrorNotification = "error";
    private const string WarningNotification = "warning";
    private const string InfoNotification = "info";

    /// <summary>
    /// Filled by injection before OnInitialized runs, so the null! initializer is never observed.
    /// All visible text on the page is looked up here by key.
    /// </summary>
    [Inject]
    private IStringLocalizer<ComponentsScreen> Text { get; set; } = null!;

    /// <summary>
    /// A second localizer, used only to build the collection list's lines through
    /// CollectionEntries.
    /// </summary>
    [Inject]
    private IStringLocalizer<CollectionEntries> EntryText { get; set; } = null!;

    // A form field's id must be unique on the page, so each instance gets its own random
    // prefix; the fields below hold what is typed into the samples.
    private readonly string _menuAnchor = $"sample-menu-{Guid.NewGuid():N}";
    /// <summary>
    /// The shared prefix for every id on the page: the dialog field, the two form fields, the tab
    /// bar and the tab panel. Two instances of this component therefore never produce the same id.
    /// </summary>
    private readonly string _samples = $"samples-{Guid.NewGuid():N}";
    /// <summary>
    /// Each text box binds to one of these strings. The value is passed in on render and written
    /// back by the field's change callback.
    /// </summary>
    private string _dialogName = string.Empty;
    private string _name = string.Empty;
    private string _refused = string.Empty;
    /// <summary>
    /// Toggled by the stripe button. When it is false the tool window is not rendered at all, but
    /// the tree's state survives because it lives in the fields below.
    /// </summary>
    private bool _toolWindowShown = true;
    /// <summary>
    /// The tree's expanded keys. It starts empty, so every folder begins closed.
    /// </summary>
    private IReadOnlySet<string> _expanded = ImmutableHashSet<string>.Empty;
    /// <summary>
    /// Stays empty until Expand first runs in OnInitialized. Without that call the tree would have
    /// no rows to show.
    /// </summary>
    private TreeRows _treeRows = TreeRows.Empty;
    /// <summary>
    /// Replaced as a whole list, never mutated in place. The notification stack therefore receives
    /// a new reference on every change.
    /// </summary>
    private IReadOnlyList<NotificationItem> _notifications = [];

    // The environments the sample lets the person choose between and manage, the sample
    // collections, and the tree of sample requests.
    private IReadOnlyList<EnvironmentDraft>? _environments;
    /// <summary>
    /// Null means no environment is in use. The first build of SampleEnvironments sets it to the
    /// local environment, and SaveTheEnvironments clears it when that environment is removed.
    /// </summary>
    private Guid? _environmentInUse;
    /// <summary>
    /// Set by both the error banner's action link and the environment picker's manage entry. It
    /// opens the environments dialog rendered in the shell group, so one section can open a dialog
    /// in another.
    /// </summary>
    private bool _managingEnvironments;
    /// <summary>
    /// These three lists stay null until their lazy properties build them, after which the same
    /// instances are reused on every render.
    /// </summary>
    private IReadOnlyList<CollectionSummary>? _collections;
    private IReadOnlyList<TreeItem>? _treeItems;
    private string? _treeSelected;

    // The states of the response panel, given as the service would return them.
    private IReadOnlyList<ResponseSample>? _responses;

    // The open editor tabs, the one selected and the items the tab bar shows for them.
    private Guid? _tab;
    /// <summary>
    /// The open requests in tab order. SampleTabs and _currentTab are snapshots derived from this
    /// list and _tab, so any change to either must be followed by LayOutTheTabs.
    /// </summary>
    private List<OpenRequest> _tabs = [];
    private IReadOnlyList<EditorTabItem> _sampleTabs = [];
    private OpenRequest? _currentTab;
    /// <summary>
    /// Built once from Collections and kept, so the collection list receives the same lines object
    /// on every render.
    /// </summary>
    private ProjectListLines? _collectionLines;
    private IReadOnlyList<Jalronor.Sdk.Ui.Components.Shell.HeaderChoiceOption> _environmentChoices = [];
    /// <summary>
    /// The environment list that _environmentChoices was last built from. It is compared by
    /// reference to decide whether the choices must be rebuilt.
    /// </summary>
    private IReadOnlyList<EnvironmentDraft>? _environmentChoicesOf;

    // The response headers the table sample and the sample responses show.
    private static readonly TableRows<ResponseHeader> SampleHeaders = TableRows<ResponseHeader>.Of(new[]
    {
        new ResponseHeader { Name = "Content-Type", Value = "application/json; charset=utf-8" },
        new ResponseHeader { Name = "Date", Value = "Mon, 28 Sep 2026 10:00:00 GMT" },
        new ResponseHeader { Name = "Server", Value = "Kestrel" },
        new ResponseHeader { Name = "Cache-Control", Value = "no-cache" },
    }, header => header.Name);

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each group gets a distinct sequence number. Because Group opens a region, the sequence
        // numbers inside one group never clash with those inside another.
        Group(builder, 0, "overlays", Text["Components_Overlays"], OverlaySamples);
        Group(builder, 1, "forms", Text["Components_Forms"], FormSamples);
        Group(builder, 2, "banners", Text["Components_Banners"], BannerSamples);
        Group(builder, 3, "collections", Text["Components_Collections"], CollectionSamples);
        Group(builder, 4, "shell", Text["Components_Shell"], ShellSamples);
        Group(builder, 5, "tree", Text["Components_Tree"], TreeSamples);
        Group(builder, 6, "editor", Text["Components_Editor"], EditorSamples);
        Group(builder, 7, "responses", Text["Components_Responses"], ResponsePanelSamples);
        Group(builder, 8, "table", Text["Components_Table"], TableSamples);
        Group(builder, 9, "notifications", Text["Components_Notifications"], NotificationSamples);
    }

    // One titled group of samples, each in a region of its own.
    private static void Group(RenderTreeBuilder builder, int sequence, string component, string title, RenderFragment content)
    {
        // A region gives this group's frames their own sequence-number scope. That is why every
        // group can number its frames from zero.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "components-group");
        builder.AddAttribute(2, "data-component", component);
        builder.OpenElement(3, "h3");
        builder.AddAttribute(4, "class", "components-group-title");
        builder.AddContent(5, title);
        builder.CloseElement();
        // The group's body is added as a fragment after the heading. Its builder calls use their
        // own sequence space.
        builder.AddContent(6, content);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Three buttons each set one flag. The overlays are rendered after the row, and only while
    /// their flag is true.
    /// </summary>
    private void OverlaySamples(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "components-row");
        builder.OpenComponent<Button>(2);
        builder.AddComponentParameter(3, "Label", Text["Components_Dialog_Open"].Value);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create(this, () => _dialogOpen = true));
        builder.CloseComponent();
        builder.OpenElement(5, "span");
        // This span's unique id is the anchor that PopupOrigin.Beside positions the context menu
        // against. Changing one without the other would detach the menu from its button.
        builder.AddAttribute(6, "id", _menuAnchor);
        builder.AddAttribute(7, "class", "components-anchor");
        builder.AddAttribute(8, "data-sample", "context-menu");
        builder.OpenComponent<Button>(9);
        builder.AddComponentParameter(10, "Label", Text["Components_ContextMenu_Open"].Value);
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create(this, () => _menuOpen = true));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "data-sample", "alert");
        builder.OpenComponent<Button>(14);
        builder.AddComponentParameter(15, "Label", Text["Components_Alert_Open"].Value);
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, () => _alertOpen = true));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // The menu closes only through OnClose, which clears the flag. Choosing a line is not
        // wired to anything here.
        if (_menuOpen)
        {
            builder.OpenComponent<Popup>(17);
            builder.AddComponentParameter(18, "Cells", MenuLines);
            builder.AddComponentParameter(19, "Label", Text["Components_ContextMenu_Label"].Value);
            builder.AddComponentParameter(20, "Origin", PopupOrigin.Beside(_menuAnchor));
            builder.AddComponentParameter(21, "OnClose", EventCallback.Factory.Create(this, () => _menuOpen = false));
            builder.CloseComponent();
        }

        // Both the cancel path and both buttons clear the same flag, so every way out of the alert
        // simply hides it.
        if (_alertOpen)
        {
            builder.OpenComponent<Alert>(22);
            builder.AddComponentParameter(23, "Kind", AlertKind.Question);
            builder.AddComponentParameter(24, "Title", Text["Components_Alert_Title"].Value);
            builder.AddComponentParameter(25, "Text", Text["Components_Alert_Text"].Value);
            builder.AddComponentParameter(26, "OnCancel", EventCallback.Factory.Create(this, () => _alertOpen = false));
            builder.AddAttribute(27, "Buttons", CancelAndOk("Components_Alert_Cancel", "Components_Alert_Ok", () => _alertOpen = false));
            builder.CloseComponent();
        }

        // Submit, cancel and both buttons all call Close. Whatever was typed stays in _dialogName,
        // so the dialog reopens showing it.
        if (_dialogOpen)
        {
            builder.OpenComponent<Dialog>(28);
            builder.AddComponentParameter(29, "Title", Text["Components_Dialog_Title"].Value);
            builder.AddComponentParameter(30, "Width", "var(--space-dialog-narrow)");
            builder.AddComponentParameter(31, "OnSubmit", EventCallback.Factory.Create(this, Close));
            builder.AddComponentParameter(32, "OnCancel", EventCallback.Factory.Create(this, Close));
            // The dialog's body is the shared labelled field, bound to _dialogName under its own
            // page-unique id.
            builder.AddAttribute(33, "ChildContent", LabelledField(DialogFieldId, _dialogName, value => _dialogName = value));
            builder.AddAttribute(34, "Buttons", CancelAndOk("Components_Dialog_Cancel", "Components_Dialog_Ok", Close));
            builder.CloseComponent();
        }
    }

    // A cancel button and a primary OK button, both doing the same thing.
    private RenderFragment CancelAndOk(string cancelKey, string okKey, Action close) => buttons =>
    {
        // The two buttons differ only in label and in the primary variant on the second. Both run
        // the caller's close action, and their sequence numbers live in this fragment's own scope.
        buttons.OpenComponent<Button>(0);
        buttons.AddComponentParameter(1, "Label", Text[cancelKey].Value);
        buttons.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, close));
        buttons.CloseComponent();
        buttons.OpenComponent<Button>(3);
        buttons.AddComponentParameter(4, "Label", Text[okKey].Value);
        buttons.AddComponentParameter(5, "Variant", ButtonVariant.Primary);
        buttons.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create(this, close));
        buttons.CloseComponent();
    };

    // A text field under its label, with an error where one is given.
    private RenderFragment LabelledField(string id, string value, Action<string> changed, string? error = null) => builder =>
    {
        // The same id is passed as the label's For and as the text field's Id, which ties the
        // label to that field. Each caller must therefore pass a distinct id.
        builder.OpenComponent<LabelledInput>(0);
        builder.AddComponentParameter(1, "Label", Text["Components_LabelledInput_Label"].Value);
        builder.AddComponentParameter(2, "For", id);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<TextField>(0);
            field.AddComponentParameter(1, "Id", id);
            field.AddComponentParameter(2, "Label", Text["Components_LabelledInput_Field"].Value);
            // Sequence 3 is skipped when there is no error. Sequence numbers only have to
            // increase, not be contiguous, so the later parameters keep their positions either
            // way.
            if (error is not null)
            {
                field.AddComponentParameter(3, "Error", error);
            }

            field.AddComponentParameter(4, "Value", value);
            // Typing calls the caller's setter. The next render then passes the new value back in
            // as Value.
            field.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, changed));
            field.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Two fields inside one group. The second always shows the localized error, whatever is typed
    /// into it, which demonstrates the error state.
    /// </summary>
    private void FormSamples(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "components-fields components-wide");
        builder.OpenComponent<FieldGroup>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(fields =>
        {
            fields.AddContent(0, LabelledField(NameFieldId, _name, value => _name = value));
            // The localized string converts to its text here, so the error parameter is non-null
            // and the error branch in LabelledField is taken.
            fields.AddContent(1, LabelledField(RefusedFieldId, _refused, value => _refused = value, Text["Components_LabelledInput_Error"]));
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// One banner per kind: warning, error and info. Each sits in its own wide container.
    /// </summary>
    private void BannerSamples(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "components-wide");
        builder.OpenComponent<Banner>(2);
        builder.AddComponentParameter(3, "Kind", BannerKind.Warning);
        builder.AddComponentParameter(4, "Text", Text["Components_Banner_Text"].Value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "components-wide");
        builder.OpenComponent<Banner>(7);
        builder.AddComponentParameter(8, "Kind", BannerKind.Error);
        builder.AddComponentParameter(9, "Text", Text["Components_Banner_Error"].Value);
        // Only the error banner carries an action. Its link opens the environments dialog that
        // ShellSamples renders.
        builder.AddAttribute(10, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<Link>(0);
            actions.AddComponentParameter(1, "Label", Text["Components_Banner_Action"].Value);
            actions.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, () => _managingEnvironments = true));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "components-wide");
        builder.OpenComponent<Banner>(13);
        builder.AddComponentParameter(14, "Kind", BannerKind.Info);
        builder.AddComponentParameter(15, "Text", Text["Components_Banner_Info"].Value);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The selection is kept in _selected and fed back in as Selected, so the list shows what was
    /// last chosen.
    /// </summary>
    private void CollectionSamples(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "components-wide");
        builder.OpenComponent<ProjectList>(2);
        builder.AddComponentParameter(3, "Label", Text["Components_Collections"].Value);
        builder.AddComponentParameter(4, "Lines", CollectionLines);
        builder.AddComponentParameter(5, "Selected", _selected);
        builder.AddComponentParameter(6, "SelectedChanged", EventCallback.Factory.Create<ProjectListSelection>(this, selection => _selected = selection));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The toolbar's content depends on whether a collection is open. The environment picker and
    /// the status bar render either way, and the environments dialog is added below while it is
    /// being managed.
    /// </summary>
    private void ShellSamples(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "components-window");
        builder.OpenComponent<MainToolbar>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(toolbar =>
        {
            // With a collection open, the switcher lists every sample collection. Current, each
            // entry's key and the lookup in OnChoose all use KeyOf, so they match.
            if (_open is { } open)
            {
                toolbar.OpenComponent<ProjectSwitcher>(0);
                toolbar.AddComponentParameter(1, "Name", open.Name);
                toolbar.AddComponentParameter(2, "Initials", open.Initials);
                toolbar.AddComponentParameter(3, "Color", open.Color.ToProjectColor());
                toolbar.AddComponentParameter(4, "Title", Text["Components_Collections"].Value);
                toolbar.AddComponentParameter(5, "Projects", SwitchableCollections);
                toolbar.AddComponentParameter(6, "Current", KeyOf(open.Id));
                toolbar.AddComponentParameter(7, "CloseLabel", Text["Components_CloseCollection"].Value);
                // Maps the chosen key back to its collection through the key index built from the
                // same list.
                toolbar.AddComponentParameter(8, "OnChoose", EventCallback.Factory.Create<string>(this, key => _open = CollectionsByKey[key]));
                // Closing sets _open to null, which switches the toolbar to the dropdown branch
                // and empties the breadcrumb.
                toolbar.AddComponentParameter(9, "OnCloseCurrent", EventCallback.Factory.Create(this, () => _open = null));
                toolbar.CloseComponent();
            }
            else
            {
                toolbar.OpenComponent<HeaderDropdown>(10);
                toolbar.AddComponentParameter(11, "Label", Text["Components_Collections"].Value);
                // With nothing open, clicking the dropdown opens the first sample collection
                // rather than offering a choice.
                toolbar.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create(this, () => _open = Collections[0]));
                toolbar.CloseComponent();
            }

            toolbar.OpenComponent<HeaderChoice>(13);
            toolbar.AddComponentParameter(14, "Title", Text["Components_Environments_Title"].Value);
            toolbar.AddComponentParameter(15, "Icon", "inline/variables");
            // This order matters. Reading Options first builds SampleEnvironments, whose first
            // build also sets _environmentInUse to the local environment. Selected, read on the
            // next line, then sees that id on the very first render.
            toolbar.AddComponentParameter(16, "Options", SampleEnvironmentChoices);
            toolbar.AddComponentParameter(17, "Selected", EnvironmentChoices.KeyOf(_environmentInUse));
            toolbar.AddComponentParameter(18, "NoneLabel", Text["Components_Environments_None"].Value);
            toolbar.AddComponentParameter(19, "ManageLabel", Text["Components_Environments_Manage"].Value);
            // The key chosen in the picker is turned back into an environment id by
            // EnvironmentChoices.IdOf and stored as the one in use.
            toolbar.AddComponentParameter(20, "SelectedChanged", EventCallback.Factory.Create<string>(this, key => _environmentInUse = EnvironmentChoices.IdOf(key)));
            toolbar.AddComponentParameter(21, "OnManage", EventCallback.Factory.Create(this, () => _managingEnvironments = true));
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();
        // The status bar follows the toolbar. Its breadcrumb holds the open collection's name, or
        // nothing when none is open.
        builder.OpenComponent<StatusBar>(4);
        builder.AddComponentParameter(5, "Label", Text["Components_StatusBar_Path"].Value);
        builder.AddComponentParameter(6, "Breadcrumb", SampleBreadcrumb);
        builder.CloseComponent();
        builder.CloseElement();

        if (_managingEnvironments)
        {
            builder.OpenComponent<EnvironmentsDialog>(7);
            builder.AddComponentParameter(8, "Environments", SampleEnvironments);
            // The cast gives the Save parameter a concrete delegate type. The dialog awaits this
            // function to learn whether its changes were accepted.
            builder.AddComponentParameter(9, "Save", (Func<IReadOnlyList<EnvironmentDraft>, Task<EnvironmentChangeAnswer>>)SaveTheEnvironments);
            // Saving and cancelling both close the dialog. Only a save has first replaced the
            // environments through SaveTheEnvironments.
            builder.AddComponentParameter(10, "OnSaved", EventCallback.Factory.Create(this, () => _managingEnvironments = false));
            builder.AddComponentParameter(11, "OnCancel", EventCallback.Factory.Create(this, () => _managingEnvironments = false));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// A vertical stripe with one button beside a tool window holding the request tree. The button
    /// shows and hides the window.
    /// </summary>
    private void TreeSamples(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "components-tool-window");
        builder.OpenComponent<VerticalStripe>(2);
        builder.AddComponentParameter(3, "Label", Text["Components_Stripe_Label"].Value);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stripe =>
        {
            stripe.OpenComponent<StripeButton>(0);
            stripe.AddComponentParameter(1, "Icon", "toolwindow/project");
            stripe.AddComponentParameter(2, "Label", Text["Components_ToolWindow_Title"].Value);
            stripe.AddComponentParameter(3, "Selected", _toolWindowShown);
            stripe.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create(this, () => _toolWindowShown = !_toolWindowShown));
            stripe.CloseComponent();
        }));
        builder.CloseComponent();

        // While hidden, the ToolWindow and its Tree are removed from the render tree. The rows,
        // expansion and selection stay in this component's fields and come back when it is shown
        // again.
        if (_toolWindowShown)
        {
            builder.OpenComponent<ToolWindow>(5);
            builder.AddComponentParameter(6, "Title", Text["Components_ToolWindow_Title"].Value);
            builder.AddComponentParameter(7, "Placement", ToolWindowPlacement.Start);
            builder.AddComponentParameter(8, "Size", (int?)300);
            builder.AddAttribute(9, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<ToolbarButton>(0);
                actions.AddComponentParameter(1, "Icon", "general/collapseAll");
                actions.AddComponentParameter(2, "Label", Text["Components_CollapseAll"].Value);
                // Collapsing all passes an empty set to Expand, which closes every folder.
                actions.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, CollapseAll));
                actions.CloseComponent();
            }));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Tree>(0);
                // The tree gets no expanded set of its own. Expansion reaches it only through the
                // rows, which Expand rebuilds whenever the tree reports a change.
                content.AddComponentParameter(1, "Rows", _treeRows);
                content.AddComponentParameter(2, "Label", Text["Components_ToolWindow_Title"].Value);
                content.AddComponentParameter(3, "Selected", _treeSelected);
                content.AddComponentParameter(4, "SelectedChanged", EventCallback.Factory.Create<string>(this, key => _treeSelected = key));
                content.AddComponentParameter(5, "ExpandedChanged", EventCallback.Factory.Create<IReadOnlySet<string>>(this, Expand));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// While any tab is open this shows the tab bar and the selected request's editor. Once every
    /// tab has been closed it shows a button that reopens the sample tabs.
    /// </summary>
    private void EditorSamples(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "components-editor");
        if (_tabs.Count > 0)
        {
            builder.OpenComponent<EditorTabs>(2);
            builder.AddComponentParameter(3, "Id", TabsId);
            builder.AddComponentParameter(4, "Tabs", SampleTabs);
            // This must use the same Guid text format as the keys TabOf produces (ToString() in
            // both places). Otherwise no tab would match and the SelectedChanged, OnClose and
            // OnSave parsing would diverge.
            builder.AddComponentParameter(5, "Selected", _tab?.ToString());
            builder.AddComponentParameter(6, "SelectedChanged", EventCallback.Factory.Create<string>(this, key => SelectTab(Guid.Parse(key))));
            builder.AddComponentParameter(7, "Label", Text["Components_Tabs_Label"].Value);
            builder.AddComponentParameter(8, "CloseOnMiddleButton", true);
            builder.AddComponentParameter(9, "OnClose", EventCallback.Factory.Create<string>(this, key => CloseTab(Guid.Parse(key))));
            builder.AddComponentParameter(10, "OnSave", EventCallback.Factory.Create<string>(this, key => SaveTab(Guid.Parse(key))));
            builder.CloseComponent();

            // _currentTab is null when _tab matches no open tab. The bar then renders with no
            // editor panel beneath it.
            if (_currentTab is { } current)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "components-editor-panel");
                // This id is the target that the selected tab item's Controls points at, linking
                // the tab to its panel.
                builder.AddAttribute(13, "id", TabPanelId);
                builder.AddAttribute(14, "role", "tabpanel");
                builder.AddAttribute(15, "aria-label", current.Title);
                builder.OpenComponent<RequestEditor>(16);
                builder.AddComponentParameter(17, "Method", current.Draft.Method);
                builder.AddComponentParameter(18, "MethodChanged", EventCallback.Factory.Create<RequestMethod>(this, method =>
                    ChangeTab(draft => draft with { Method = method })));
                builder.AddComponentParameter(19, "Url", current.Draft.Url);
                builder.AddComponentParameter(20, "UrlChanged", EventCallback.Factory.Create<string>(this, url =>
                    ChangeTab(draft => draft with { Url = url, Parameters = RequestTables.ParametersAfterTyping(url, draft.Parameters) })));
                builder.AddComponentParameter(21, "Parameters", current.Draft.Parameters);
                builder.AddComponentParameter(22, "ParametersChanged", EventCallback.Factory.Create<IReadOnlyList<RequestRow>>(this, rows =>
                    ChangeTab(draft => draft with { Parameters = rows, Url = RequestTables.AddressAfterEditing(draft.Url, rows) })));
                builder.AddComponentParameter(23, "PathValues", current.Draft.PathValues);
                builder.AddComponentParameter(24, "PathValuesChanged", EventCallback.Factory.Create<IReadOnlyList<PathParameterValue>>(this, values =>
                    ChangeTab(draft => draft with { PathValues = values })));
                builder.AddComponentParameter(25, "Headers", current.Draft.Headers);
                builder.AddComponentParameter(26, "HeadersChanged", EventCallback.Factory.Create<IReadOnlyList<RequestRow>>(this, rows =>
                    ChangeTab(draft => draft with { Headers = rows })));
                builder.AddComponentParameter(27, "Body", current.Draft.Body);
                builder.AddComponentParameter(28, "BodyChanged", EventCallback.Factory.Create<BodyDraft>(this, body =>
                    ChangeTab(draft => draft with { Body = body })));
                builder.AddComponentParameter(29, "Sending", current.Sending);
                builder.AddComponentParameter(30, "Refusal", current.Refusal);
                builder.AddComponentParameter(31, "OnSend", EventCallback.Factory.Create(this, SendTab));
                builder.AddComponentParameter(32, "OnCancel", EventCallback.Factory.Create(this, () => { }));
                // The response fragment captures this render's tab, so it shows that tab's answer
                // and sending flag.
                builder.AddAttribute(33, "Response", (RenderFragment)(response =>
                {
                    response.OpenComponent<ResponsePanel>(0);
                    response.AddComponentParameter(1, "Answer", current.Answer);
                    response.AddComponentParameter(2, "Sending", current.Sending);
                    response.CloseComponent();
                }));
                // Keying the editor by the request id makes Blazor create a fresh editor when
                // another tab is selected, instead of reusing one with new parameters.
                builder.SetKey(current.Id);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "components-row");
            builder.OpenComponent<Button>(36);
            builder.AddComponentParameter(37, "Label", Text["Components_Editor_Reopen"].Value);
            builder.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create(this, OpenTheTabs));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders every sample from Responses in list order, each in a captioned figure. Within the
    /// loop body, each iteration reuses the same sequence numbers.
    /// </summary>
    private void ResponsePanelSamples(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "components-responses");
        foreach (var sample in Responses)
        {
            builder.OpenElement(2, "figure");
            builder.AddAttribute(3, "class", "components-response");
            // The sample's Name is emitted as an attribute so each figure can be told apart in the
            // markup.
            builder.AddAttribute(4, "data-response", sample.Name);
            builder.OpenElement(5, "figcaption");
            builder.AddAttribute(6, "class", "components-response-caption");
            builder.AddContent(7, Text[sample.CaptionKey].Value);
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "components-response-panel");
            builder.OpenComponent<ResponsePanel>(10);
            builder.AddComponentParameter(11, "Answer", sample.Answer);
            builder.AddComponentParameter(12, "Sending", sample.Sending);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A two-column table of the shared sample headers. The Row template turns each header into a
    /// name cell and a value cell.
    /// </summary>
    private void TableSamples(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "components-table");
        builder.OpenComponent<DataTable<ResponseHeader>>(2);
        builder.AddComponentParameter(3, "Columns", SampleColumns);
        builder.AddComponentParameter(4, "Rows", SampleHeaders);
        builder.AddComponentParameter(5, "Label", Text["Components_Table"].Value);
        builder.AddAttribute(6, "Row", (RenderFragment<ResponseHeader>)(header => row =>
        {
            row.OpenComponent<TableCell>(0);
            row.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, header.Name)));
            row.CloseComponent();
            row.OpenComponent<TableCell>(2);
            // The value is passed as the cell's Title as well as its content.
            row.AddComponentParameter(3, "Title", header.Value);
            row.AddAttribute(4, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, header.Value)));
            row.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The button resets the stack to all three notifications, including any closed earlier.
    /// Closing an item removes it by key.
    /// </summary>
    private void NotificationSamples(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "components-row");
        builder.OpenComponent<Button>(2);
        builder.AddComponentParameter(3, "Label", Text["Components_Notifications_Show"].Value);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create(this, ShowTheNotifications));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "components-notifications");
        builder.OpenComponent<NotificationStack>(7);
        builder.AddComponentParameter(8, "Items", _notifications);
        builder.AddComponentParameter(9, "OnClose", EventCallback.Factory.Create<string>(this, CloseTheNotification));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Built on first read and kept after that. A save replaces the kept list, and an empty saved
    /// list is not null, so the defaults are never rebuilt.
    /// </summary>
    private IReadOnlyList<EnvironmentDraft> SampleEnvironments
    {
        get
        {
            if (_environments is null)
            {
                // One environment with a secret variable, the one in use, and one without
                // variables.
                var local = new EnvironmentDraft
                {
                    Id = Guid.NewGuid(),
                    Name = Text["Components_Environment_Local"],
                    Variables =
                    [
                        new VariableDraft { Name = Text["Components_Environment_BaseName"], Value = Text["Components_Environment_BaseValue"] },
                        new VariableDraft
                        {
                            Name = Text["Components_Environment_TokenName"],
                            Value = Text["Components_Environment_TokenValue"],
                            Secret = true,
                        },
                    ],
                };
                _environments =
                [
                    local,
                    new EnvironmentDraft { Id = Guid.NewGuid(), Name = Text["Components_Environment_Production"] },
                ];
                // Only the first build marks an environment as in use. Later reads leave
                // _environmentInUse as the picker or a save last set it.
                _environmentInUse = local.Id;
            }

            return _environments;
        }
    }

    /// <summary>
    /// Adopts the dialog's list as the new environments and reports success at once, with no work
    /// done asynchronously.
    /// </summary>
    private Task<EnvironmentChangeAnswer> SaveTheEnvironments(IReadOnlyList<EnvironmentDraft> environments)
    {
        _environments = environments;

        // Where the one that was in use was removed, none is in use any more.
        var stillThere = false;
        foreach (var environment in environments)
        {
            // Compares every environment against the one in use. An empty list, or a
            // _environmentInUse that is already null, leaves stillThere false, so the result is
            // none in use.
            stillThere |= environment.Id == _environmentInUse;
        }

        if (!stillThere)
        {
            _environmentInUse = null;
        }

        // The new list reference makes SampleEnvironmentChoices rebuild the picker's options on
        // its next read.
        return Task.FromResult(EnvironmentChangeAnswer.Done());
    }

    /// <summary>
    /// The lazily built index from collection key to collection, used to resolve the switcher's
    /// choice.
    /// </summary>
    private IReadOnlyDictionary<string, CollectionSummary>? _collectionsByKey;

    private IReadOnlyDictionary<string, CollectionSummary> CollectionsByKey
    {
        get
        {
            if (_collectionsByKey is null)
            {
                // The keys are KeyOf's fixed-format Guid strings, so an ordinal comparison is
                // enough. The index is built from the cached Collections, so it stays valid for
                // the life of the instance.
                var index = new Dictionary<string, CollectionSummary>(StringComparer.Ordinal);
                foreach (var collection in Collections)
                {
                    index[KeyOf(collection.Id)] = collection;
                }

                _collectionsByKey = index;
            }

            return _collectionsByKey;
        }
    }

    /// <summary>
    /// Copies every notification whose key differs into a new list. An unknown key yields an equal
    /// copy, and a key shared by several items would remove them all.
    /// </summary>
    private void CloseTheNotification(string key)
    {
        var remaining = new List<NotificationItem>(_notifications.Count);
        foreach (var notification in _notifications)
        {
            if (notification.Key != key)
            {
                remaining.Add(notification);
            }
        }

        // Assigning a new list instead of removing in place gives the notification stack a changed
        // reference.
        _notifications = remaining;
    }

    /// <summary>
    /// The three sample collections, created once with fresh ids. Their request counts are 3, 1 and
    /// 0.
    /// </summary>
    private IReadOnlyList<CollectionSummary> Collections => _collections ??=
    [
        Sample(Text["Components_Collection_Store"], IdentityColor.Cobalt, 3),
        Sample(Text["Components_Collection_Payments"], IdentityColor.Amber, 1),
        Sample(Text["Components_Collection_Catalogue"], IdentityColor.Ocean, 0),
    ];

    /// <summary>
    /// Built once and reused by every call to Expand. Only folders get an icon and children, while
    /// leaves come from Request.
    /// </summary>
    private IReadOnlyList<TreeItem> TreeItems => _treeItems ??=
    [
        // A folder of requests with a nested folder, and two requests at the top.
        new TreeItem
        {
            Key = OrdersNode,
            Label = Text["Components_Tree_Orders"],
            Icon = "nodes/folder",
            Children =
            [
                Request(ListNode, Text["Components_Tree_List"]),
                Request(CreateNode, Text["Components_Tree_Create"]),
                new TreeItem
                {
                    Key = ItemsNode,
                    Label = Text["Components_Tree_Items"],
                    Icon = "nodes/folder",
                    Children =
                    [
                        Request(ReplaceNode, Text["Components_Tree_Replace"]),
                        Request(ChangeNode, Text["Components_Tree_Change"]),
                        Request(RemoveNode, Text["Components_Tree_Remove"]),
                    ],
                },
            ],
        },

        Request(CheckNode, Text["Components_Tree_Check"]),
        Request(OptionsNode, Text["Components_Tree_Options"]),
    ];

    /// <summary>
    /// Computed on every read: one entry holding the open collection's name, or an empty list when
    /// none is open.
    /// </summary>
    private IReadOnlyList<StatusBarEntry> SampleBreadcrumb =>
    _open is { } open
        ? [new StatusBarEntry { Key = _samples + "-path", Text = open.Name }]
        : [];

    /// <summary>
    /// The five ids below all extend the per-instance prefix, each with its own suffix so none
    /// repeats on the page.
    /// </summary>
    private string DialogFieldId => _samples + "-dialog-name";

    private string NameFieldId => _samples + "-name";

    private string RefusedFieldId => _samples + "-refused";

    private string TabsId => _samples + "-tabs";

    private string TabPanelId => _samples + "-tab-panel";

    // The tab bar's items, rebuilt from the open requests whenever they change.
    private IReadOnlyList<EditorTabItem> SampleTabs => _sampleTabs;

    /// <summary>
    /// Rebuilds the tab items and finds the current tab. It must run after every change to _tabs or
    /// _tab, because both snapshots and each item's Controls depend on them.
    /// </summary>
    private void LayOutTheTabs()
    {
        _sampleTabs = [.. _tabs.Select(TabOf)];
        // List.Find returns null when no tab has the selected id, which hides the editor panel.
        _currentTab = _tabs.Find(tab => tab.Id == _tab);
    }

    /// <summary>
    /// Only the selected tab's item gets Controls set to the panel id. The others get null, so
    /// changing the selection requires a new layout.
    /// </summary>
    private EditorTabItem TabOf(OpenRequest tab) => new()
    {
        Key = tab.Id.ToString(),
        Label = tab.Title,
        Before = MethodOf(tab.Draft.Method),
        Modified = tab.Modified,
        Controls = tab.Id == _tab ? TabPanelId : null,
    };

    /// <summary>
    /// Selecting a tab changes which item controls the panel and which editor is shown, so the tabs
    /// are laid out again.
    /// </summary>
    private void SelectTab(Guid id)
    {
        _tab = id;
        LayOutTheTabs();
    }

    /// <summary>
    /// Cached after the first read, since Collections never changes.
    /// </summary>
    private ProjectListLines CollectionLines =>
    _collectionLines ??= ProjectListLines.Of(
    new CollectionEntries(EntryText).Of(Collections));

    /// <summary>
    /// Rebuilds the choices only when the environment list is a different object than last time.
    /// Mutating a list in place would therefore not be noticed, while replacing it would.
    /// </summary>
    private IReadOnlyList<Jalronor.Sdk.Ui.Components.Shell.HeaderChoiceOption> SampleEnvironmentChoices
    {
        get
        {
            var environments = SampleEnvironments;
            if (!ReferenceEquals(_environmentChoicesOf, environments))
            {
                _environmentChoicesOf = environments;
                _environmentChoices = EnvironmentChoices.Of(environments);
            }

            return _environmentChoices;
        }
    }

    // A tab's method, written the way the workspace writes it everywhere.
    private static RenderFragment MethodOf(RequestMethod method) => builder =>
    {
        builder.OpenComponent<RequestMethodText>(0);
        builder.AddComponentParameter(1, "Method", method);
        builder.CloseComponent();
    };

    /// <summary>
    /// Rebuilt on each read. The name column is fixed at 40% width and the value column takes no
    /// width of its own.
    /// </summary>
    private IReadOnlyList<DataColumn> SampleColumns =>
    [
        new DataColumn { Label = Text["Components_Table_Name"], Width = "40%" },
        new DataColumn { Label = Text["Components_Table_Value"] },
    ];

    /// <summary>
    /// Built anew on each read. The keys identify the two lines and the labels come from the
    /// localizer.
    /// </summary>
    private IReadOnlyList<PopupCell> MenuLines =>
    [
        new PopupLine { Key = RenameLine, Label = Text["Components_ContextMenu_Rename"], Icon = "general/edit" },
        new PopupLine { Key = RemoveLine, Label = Text["Components_ContextMenu_Remove"], Icon = "general/remove" },
    ];

    private IReadOnlyList<ProjectSwitcherEntry>? _switchable;

    /// <summary>
    /// The switcher's entries, built once from Collections. Each key comes from KeyOf, matching
    /// both CollectionsByKey and Current.
    /// </summary>
    private IReadOnlyList<ProjectSwitcherEntry> SwitchableCollections =>
    _switchable ??=
    [
        .. Collections.Select(collection => new ProjectSwitcherEntry
        {
            Key = KeyOf(collection.Id),
            Name = collection.Name,
            Initials = collection.Initials,
            Color = collection.Color.ToProjectColor(),
        }),
    ];

    /// <summary>
    /// Format N writes the 32 hex digits without hyphens, and the invariant culture keeps the text
    /// the same everywhere. All collection keys go through here.
    /// </summary>
    private static string KeyOf(Guid id) => id.ToString("N", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Initials are the name's first two characters in upper case, or fewer for a shorter name: a
    /// name such as "orders" gives "OR", and a one-letter name gives that letter. This overload and
    /// the response overload of Sample are told apart by their argument types.
    /// </summary>
    private static CollectionSummary Sample(string name, IdentityColor color, int requests) => new()
    {
        Id = Guid.NewGuid(),
        Name = name,
        Initials = name[..Math.Min(2, name.Length)].ToUpperInvariant(),
        Color = color,
        Requests = requests,
    };

    /// <summary>
    /// A leaf node with only a key and a label. It has no icon or children, unlike the folders.
    /// </summary>
    private static TreeItem Request(string key, string name) => new()
    {
        Key = key,
        Label = name,
    };

    /// <summary>
    /// Ten response states, built once. Before and failed states come first and last around the
    /// received ones, and the order here is the order shown.
    /// </summary>
    private IReadOnlyList<ResponseSample> Responses => _responses ??=
    [
        // The panel before anything is sent, which is what it is on opening.
        new ResponseSample { Name = "before", CaptionKey = "Components_Response_Before", Answer = null },

        // A response with content, shown as it is received.
        new ResponseSample
        {
            Name = "json",
            CaptionKey = "Components_Response_Json",
            Answer = Sample(200, "OK", ResponseBodyKind.Json, Text["Components_Response_JsonBody"]),
        },

        // A response with content that is not JSON, an error the server still returns.
        new ResponseSample
        {
            Name = "not-found",
            CaptionKey = "Components_Response_NotFound",
            Answer = Sample(404, "Not Found", ResponseBodyKind.Text, Text["Components_Response_TextBody"]),
        },

        // A server error with no content at all.
        new ResponseSample
        {
            Name = "server-error",
            CaptionKey = "Components_Response_ServerError",
            Answer = Sample(500, "Internal Server Error", ResponseBodyKind.Empty, null),
        },

        // A redirection status, likewise without content.
        new ResponseSample
        {
            Name = "redirect",
            CaptionKey = "Components_Response_Redirect",
            Answer = Sample(304, "Not Modified", ResponseBodyKind.Empty, null),
        },

        // Content the client cannot show as text.
        new ResponseSample
        {
            Name = "binary",
            CaptionKey = "Components_Response_Binary",
            Answer = Sample(200, "OK", ResponseBodyKind.Binary, null),
        },

        // Content larger than the client keeps, of which only the part kept is shown.
        new ResponseSample
        {
            Name = "truncated",
            CaptionKey = "Components_Response_Truncated",
            Answer = Truncated(Sample(200, "OK", ResponseBodyKind.Text, Text["Components_Response_TextBody"])),
        },

        // While the send is running, the same panel.
        new ResponseSample
        {
            Name = "sending",
            CaptionKey = "Components_Response_Sending",
            Answer = Sample(200, "OK", ResponseBodyKind.Json, Text["Components_Response_JsonBody"]),
            Sending = true,
        },

        // No response at all: the server could not be reached, so there are no headers or
        // content, and the status readout says what happened.
        new ResponseSample
        {
            Name = "failed",
            CaptionKey = "Components_Response_Failed",
            Answer = SendAnswer.Failed(new FailedAnswer
            {
                Reason = SendFailureReason.HostNotFound,
                Host = "api.example.invalid",
            }),
        },

        // Cancelled by the person rather than failed.
        new ResponseSample
        {
            Name = "cancelled",
            CaptionKey = "Components_Response_Cancelled",
            Answer = SendAnswer.Failed(new FailedAnswer { Reason = SendFailureReason.Cancelled }),
        },
    ];

    /// <summary>
    /// Replaces the received response's sizes whatever they were. The long arithmetic gives a shown
    /// size of 10,485,760 bytes out of 11,534,336.
    /// </summary>
    private static SendAnswer Truncated(SendAnswer answer) =>
        SendAnswer.Received(answer.Response with { Truncated = true, ShownSize = 10L * 1024 * 1024, Size = 11L * 1024 * 1024 });

    /// <summary>
    /// Builds a received answer carrying the shared headers. Size and shown size equal the body
    /// text's character count when there is one, 18,432 (18 × 1024) for binary content, and 0
    /// otherwise. Duration is 1,420 ms for binary content and 123 ms for everything else, so an
    /// empty 500 gives size 0 after 123 ms.
    /// </summary>
    private SendAnswer Sample(int code, string phrase, ResponseBodyKind kind, string? body) =>
    SendAnswer.Received(new ReceivedAnswer
    {
        StatusCode = code,
        ReasonPhrase = phrase,
        Headers = SampleHeaders.Items,
        BodyKind = kind,
        BodyText = body,
        ShownSize = body?.Length ?? (kind == ResponseBodyKind.Binary ? 18 * 1024 : 0),
        Size = body?.Length ?? (kind == ResponseBodyKind.Binary ? 18 * 1024 : 0),
        Duration = TimeSpan.FromMilliseconds(kind == ResponseBodyKind.Binary ? 1_420 : 123),
    });

    /// <summary>
    /// Acts only on the selected tab. It does nothing when no open tab has the selected id.
    /// </summary>
    private void SendTab()
    {
        var at = _tabs.FindIndex(tab => tab.Id == _tab);
        if (at < 0)
        {
            return;
        }

        // A tab with an address gets a sample response; one without is refused, so that the
        // editor points at the missing address.
        _tabs[at] = string.IsNullOrWhiteSpace(_tabs[at].Draft.Url)
            ? _tabs[at] with { Refusal = AddressRefusal.Required }
            : _tabs[at] with { Answer = Sample(200, "OK", ResponseBodyKind.Json, Text["Components_Response_JsonBody"]), Refusal = null };
        // The answer or refusal now lives in the replaced tab record, and relaying makes
        // _currentTab point at the new record.
        LayOutTheTabs();
    }

    /// <summary>
    /// Replaces any open tabs with a fresh list of three and selects the first. This runs once at
    /// start and again from the reopen button.
    /// </summary>
    private void OpenTheTabs()
    {
        // Three saved requests, the second edited since it was saved.
        var second = OpenRequest.Of(
            new SavedRequest
            {
                Id = Guid.NewGuid(),
                Name = Text["Components_Tree_Create"],
                Method = RequestMethod.Post,
                Url = string.Empty,
            },
            null);

        _tabs =
        [
            OpenRequest.Of(new SavedRequest
            {
                Id = Guid.NewGuid(),
                Name = Text["Components_Tree_List"],
                Method = RequestMethod.Get,
                Url = "https://api.example.com/orders",
            }, null),
            second.Edited(second.Draft with { Url = "https://api.example.com/orders" }),
            OpenRequest.Of(new SavedRequest
            {
                Id = Guid.NewGuid(),
                Name = Text["Components_Tree_Check"],
                Method = RequestMethod.Head,
                Url = "https://api.example.com/health",
            }, null),
        ];
        // Selecting the first tab before LayOutTheTabs runs is what gives that tab the panel and
        // makes it current.
        _tab = _tabs[0].Id;
        LayOutTheTabs();
    }

    /// <summary>
    /// Applies the editor's change to the selected tab's draft, and does nothing when no tab is
    /// selected.
    /// </summary>
    private void ChangeTab(Func<RequestDraft, RequestDraft> change)
    {
        var at = _tabs.FindIndex(tab => tab.Id == _tab);
        if (at >= 0)
        {
            // An edit from the editor applies to the selected tab, and the refusal of an earlier
            // send goes with it.
            _tabs[at] = _tabs[at].Edited(change(_tabs[at].Draft)) with { Refusal = null };
            LayOutTheTabs();
        }
    }

    /// <summary>
    /// Works on the tab named by its id, which need not be the selected one, since the tab bar
    /// reports which tab asked to be saved.
    /// </summary>
    private void SaveTab(Guid id)
    {
        var at = _tabs.FindIndex(tab => tab.Id == id);
        if (at >= 0)
        {
            // What is shown becomes what is saved, so the tab no longer shows itself as
            // modified.
            _tabs[at] = _tabs[at].SavedAs(_tabs[at].Draft, _tabs[at].Changes);
            LayOutTheTabs();
        }
    }

    /// <summary>
    /// Removes the tab. When the closed tab was selected, the selection moves as described below;
    /// otherwise the selection stays put.
    /// </summary>
    private void CloseTab(Guid id)
    {
        var at = _tabs.FindIndex(tab => tab.Id == id);
        if (at < 0)
        {
            return;
        }

        _tabs.RemoveAt(at);
        // For example, with tabs A, B and C and B selected at index 1, closing B leaves A and C,
        // and Min(1, 1) selects C. Closing a selected C at index 2 leaves A and B, and Min(2, 1)
        // selects B. Closing the only tab sets the selection to null.
        if (_tab == id)
        {
            // The tab on the right takes the selection, and where the last was closed, the one
            // before it.
            _tab = _tabs.Count == 0 ? null : _tabs[Math.Min(at, _tabs.Count - 1)].Id;
        }

        LayOutTheTabs();
    }

    /// <summary>
    /// Passes an empty set, so no folder stays open.
    /// </summary>
    private void CollapseAll() => Expand(ImmutableHashSet<string>.Empty);

    /// <summary>
    /// Stores the expanded set and lays the tree's rows out again from TreeItems. The tree shows
    /// only what these rows contain.
    /// </summary>
    private void Expand(IReadOnlySet<string> expanded)
    {
        _expanded = expanded;
        _treeRows = TreeRows.Of(TreeItems, _expanded);
    }

    /// <summary>
    /// Three notifications: error, warning and info, each keyed by its constant. The info one has a
    /// title but no text.
    /// </summary>
    private void ShowTheNotifications()
    {
        _notifications =
        [
            new NotificationItem
            {
                Key = ErrorNotification,
                Kind = NotificationKind.Error,
                Title = Text["Components_Notification_ErrorTitle"],
                Text = Text["Components_Notification_ErrorText"],
            },
            new NotificationItem
            {
                Key = WarningNotification,
                Kind = NotificationKind.Warning,
                Title = Text["Components_Notification_WarningTitle"],
                Text = Text["Components_Notification_WarningText"],
            },
            new NotificationItem
            {
                Key = InfoNotification,
                Kind = NotificationKind.Info,
                Title = Text["Components_Notification_InfoTitle"],
            },
        ];
    }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // The order here matters. A collection is open before the shell first renders, the tabs
        // are laid out before the editor renders, and the tree rows exist before the tree renders.
        _open = Collections[0];
        ShowTheNotifications();
        OpenTheTabs();

        // The tree's rows are laid out once, with every folder closed.
        Expand(_expanded);
    }

    /// <summary>
    /// The three overlay flags start false, so no overlay shows until its button is clicked.
    /// </summary>
    private bool _dialogOpen;
    private bool _menuOpen;
    private bool _alertOpen;
    /// <summary>
    /// The collection list's selection. It starts null, meaning nothing is selected.
    /// </summary>
    private ProjectListSelection? _selected;
    /// <summary>
    /// The collection shown as open in the shell. OnInitialized sets it to the first sample, and
    /// closing it sets it back to null.
    /// </summary>
    private CollectionSummary? _open;

    /// <summary>
    /// Shared by the dialog's submit, cancel and both buttons.
    /// </summary>
    private void Close() => _dialogOpen = false;

    /// <summary>
    /// One captioned response state. Name labels the figure in the markup, CaptionKey is the
    /// localizer key for its caption, and Answer is null for the state before anything is sent.
    /// </summary>
    private sealed record ResponseSample
    {
        public required string Name { get; init; }

        public required string CaptionKey { get; init; }

        public required SendAnswer? Answer { get; init; }

        /// <summary>
        /// When not set, this is false, which means the panel is not sending.
        /// </summary>
        public bool Sending { get; init; }
    }
}
