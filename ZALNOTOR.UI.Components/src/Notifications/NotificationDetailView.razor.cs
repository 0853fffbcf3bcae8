/*
 * Shows the details of one notification, picked by its UUID, inside a card, with a toolbar that
 * exports the data and controls automatic refresh. The data-fetcher base class calls
 * GetDataBackgroundAsync to load the data and keeps the result as a snapshot. BuildRenderTree and
 * ButtonExportClick both read that same snapshot. The render tree is built by hand with fixed
 * sequence numbers. Each static helper takes a base sequence number and uses the next few numbers
 * after it, so the base numbers passed in leave gaps between them.
 */
using System.Threading;
using ZenroRo.Core.Tools.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using ZALNOTOR.UI.Components.Components.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using RegularIcons = Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace ZALNOTOR.UI.Components.Components.Notifications;

#region CodeBehind

public class NotificationDetailView : DataFetcherComponent<NotificationDetailView.ViewWrapperModel>
{
    /// <summary>
    /// Its ItemsPerPage starts at 1 but is overwritten from CEGlobalState on every render that has
    /// data.
    /// </summary>
    private readonly PaginationState pagination = new()
    {
        ItemsPerPage = 1,
    };

    [Inject] private INotificationServiceV2 NotificationService { get; set; } = default!;
    [Inject] private IBrowserTimeProvider BrowserTimeProvider { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] public required IEliteNavigationService eliteNavigationService { get; set; }
    [Inject] private CEGlobalState CEGlobalState { get; set; } = default!;
    [Parameter] public required string NotificationUUID { get; set; }
    /// <summary>
    /// Set by the reference capture at sequence 3, which only runs once a snapshot exists, so it is
    /// assigned before the Export button that uses it can be clicked.
    /// </summary>
    private DownloadHidden _downloadhiddencontrol { get; set; } = default!;

    public Task ButtonExportClick(MouseEventArgs mouseEventArgs)
    {
        // Reads the same snapshot that was rendered, so the export matches what is on screen even
        // if a refresh is running.
        var viewWrapper = this.GetDataSnapshot();
        // With no data yet, this throws ArgumentNullException and names the parameter "_data".
        ArgumentNullException.ThrowIfNull(viewWrapper, "_data");

        // Serializes the whole wrapper record, so the JSON has the notification nested under a
        // Notification property.
        return _downloadhiddencontrol.DownloadObjectAsJson(viewWrapper, "Notifications");
    }

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // Refresh events from the notification service and from the global state are both
        // registered as automatic refresh events.
        options.AutomaticRefreshEvents =
        [
            this.CreateRefreshEvent(NotificationService),
            this.CreateRefreshEvent(this.CEGlobalState),
        ];
            
        return base.SetDataFetcherOptionsAsync(options);
    }

    protected override async Task<ViewWrapperModel?> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // Loads every notification and filters on the UUID. Single throws if no notification
        // matches, or if more than one does.
        return new ViewWrapperModel(
        (await NotificationService.GetAllNotificationsAsync(CancellationToken.None)).Where(n => (n.NotificationUUID.UUID == NotificationUUID)).Single());
    }
        
    /// <summary>
    /// Wraps the DTO so the base class holds one snapshot object that rendering and export share.
    /// </summary>
    public record ViewWrapperModel(NotificationDTOV2 Notification);

    #region  page controls

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var viewWrapper = GetDataSnapshot();

        // The progress bar is always emitted, even before data arrives, and its visibility follows
        // IsLoading.
        __builder.OpenComponent<FluentProgress>(0);
        __builder.AddComponentParameter(1, "Visible", IsLoading);
        __builder.CloseComponent();

        // Until the first fetch succeeds, only the progress bar is rendered.
        if (viewWrapper is not null)
        {
            __builder.OpenComponent<DownloadHidden>(2);
            __builder.AddComponentReferenceCapture(3, value => _downloadhiddencontrol = (DownloadHidden)value);
            __builder.CloseComponent();

            __builder.OpenComponent<FluentToolbar>(5);
            __builder.AddAttribute(6, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<FluentButton>(7);
                toolbar.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonExportClick));
                toolbar.AddComponentParameter(9, "IconStart", new RegularIcons.Size20.SaveCopy());
                toolbar.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(11, "Export")));
                toolbar.CloseComponent();

                // Passes this component as the only refresher, so these buttons act on this view's
                // automatic refresh.
                toolbar.OpenComponent<ButtonsAutomaticRefresh>(13);
                toolbar.AddComponentParameter(14, "AutomaticRefreshers", new IAutomaticRefresh[] { this });
                toolbar.CloseComponent();
            }));
            __builder.CloseComponent();

            // Reassigned on each render so a change to the global page size takes effect on the
            // next render.
            pagination.ItemsPerPage = this.CEGlobalState.ItemsPerPage;

            __builder.OpenComponent<FluentCard>(15);
            __builder.AddComponentParameter(16, "Height", "fit-content");
            __builder.AddAttribute(17, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<FluentGrid>(18);
                card.AddComponentParameter(19, "Spacing", 1);
                card.AddComponentParameter(20, "Justify", JustifyContent.FlexStart);
                // The notification comes from the snapshot taken at the start of this render and
                // is captured in the lambda.
                card.AddAttribute(21, "ChildContent", (RenderFragment)(grid => BuildNotificationGrid(grid, viewWrapper.Notification)));
                card.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }

    /// <summary>
    /// Lays out four grid items in this order: the timestamp as a full-width title, type and
    /// dismissed state side by side at half width, then the message at full width. The base
    /// sequences are spaced so each helper's range stays clear of the next. For example,
    /// AddValueCard at 41 uses 41 to 44, and the stack inside it starts at 45.
    /// </summary>
    private static void BuildNotificationGrid(RenderTreeBuilder grid, NotificationDTOV2 notification)
    {
        AddGridItem(grid, 22, 12, item =>
        {
            item.OpenComponent<FluentLabelDateTimeUTC>(25);
            item.AddComponentParameter(26, "Typo", Typography.PageTitle);
            item.AddAttribute(27, "ChildContent", (RenderFragment)(content => content.AddContent(28, notification.When)));
            item.CloseComponent();
        });

        AddGridItem(grid, 30, 6, item => AddStack(item, 33, Orientation.Vertical, stack =>
        {
            AddLabel(stack, 36, Typography.Header, "Type:");
            AddValueCard(stack, 41, card => AddStack(card, 45, Orientation.Horizontal, value =>
            {
                AddLabel(value, 48, Typography.Body, notification.NotificationType.ToString());
                // Warning, Error and Success each get their own icon and color. Any other value
                // falls to the Info icon.
                switch (notification.NotificationType)
                {
                    case MessageTypes.Warning:
                        AddIcon(value, 52, new RegularIcons.Size24.Warning(), Color.Warning);
                        break;
                    case MessageTypes.Error:
                        AddIcon(value, 55, new RegularIcons.Size24.ErrorCircle(), Color.Error);
                        break;
                    case MessageTypes.Success:
                        AddIcon(value, 58, new RegularIcons.Size24.CheckmarkCircle(), Color.Success);
                        break;
                    default:
                        AddIcon(value, 61, new RegularIcons.Size24.Info(), Color.Info);
                        break;
                }
            }));
        }));

        AddGridItem(grid, 65, 6, item => AddStack(item, 68, Orientation.Vertical, stack =>
        {
            AddLabel(stack, 71, Typography.Header, "Dismissed?:");
            AddValueCard(stack, 76, card => AddStack(card, 80, Orientation.Horizontal, value =>
            {
                AddLabel(value, 83, Typography.Body, notification.IsDismissed ? "Yes" : "No");
            }));
        }));

        AddGridItem(grid, 88, 12, item => AddStack(item, 91, Orientation.Vertical, stack =>
        {
            AddLabel(stack, 94, Typography.Header, "Message:");
            AddValueCard(stack, 99, card =>
            {
                // A null, empty or whitespace-only message is shown as "No Notes".
                AddLabel(card, 103, Typography.Body, string.IsNullOrWhiteSpace(notification.NotificationMessage) ? "No Notes" : notification.NotificationMessage);
            });
        }));
    }

    /// <summary>
    /// Uses sequence, sequence+1 and sequence+2. In the calls above, xs 12 spans the full row and
    /// xs 6 spans half of it.
    /// </summary>
    private static void AddGridItem(RenderTreeBuilder builder, int sequence, int xs, RenderFragment content)
    {
        builder.OpenComponent<FluentGridItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", (int?)xs);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+2 and wraps the content in a FluentStack with the given
    /// orientation.
    /// </summary>
    private static void AddStack(RenderTreeBuilder builder, int sequence, Orientation orientation, RenderFragment content)
    {
        builder.OpenComponent<FluentStack>(sequence);
        builder.AddComponentParameter(sequence + 1, "Orientation", orientation);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+3 to draw a minimal card on the neutral layer-1 background,
    /// which sets each value apart from its header label.
    /// </summary>
    private static void AddValueCard(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenComponent<FluentCard>(sequence);
        builder.AddComponentParameter(sequence + 1, "Style", "background-color: var(--neutral-layer-1)");
        builder.AddComponentParameter(sequence + 2, "MinimalStyle", true);
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+3. The text is written at sequence+3 inside the label's child
    /// content.
    /// </summary>
    private static void AddLabel(RenderTreeBuilder builder, int sequence, Typography typo, string? text)
    {
        builder.OpenComponent<FluentLabel>(sequence);
        builder.AddComponentParameter(sequence + 1, "Typo", typo);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 3, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The new() constraint lets the icon's own type close the generic FluentIcon component. The
    /// method uses sequence through sequence+2.
    /// </summary>
    private static void AddIcon<TIcon>(RenderTreeBuilder builder, int sequence, TIcon icon, Color color)
        where TIcon : Icon, new()
    {
        builder.OpenComponent<FluentIcon<TIcon>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", icon);
        builder.AddComponentParameter(sequence + 2, "Color", (Color?)color);
        builder.CloseComponent();
    }

    #endregion
}

#endregion
