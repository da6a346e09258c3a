/*
 * Builds the whole data flow designer by hand for each render pass. It lays out a header with a
 * File menu and toolbar, then a body holding the sidebar, diagram canvas and property panel, then
 * a status bar, then optional log and dialog overlays, and ends with an inline style sheet. The
 * method itself changes no state except through small lambdas. Each control hands its event to a
 * handler method or sets a field such as _fileMenuOpen, _activePortTab or _logTab, and the next
 * render reads those fields back. That next render is triggered by every EventCallback created
 * with this as receiver. Each Open must be matched by a Close in order, and each call site keeps
 * its own fixed sequence number, so the diff can pair old and new frames.
 */
using QualaRix.DataFlow;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Evnobex.Components.Tools;

/// <summary>
/// Blazor component for designing and executing visual data flows.
/// Shows the flow list, diagram canvas for step/connection editing, and a property panel.
/// </summary>
public partial class EvnobexDataFlow : ComponentBase
{
    /// <summary>
    /// Hand-written render tree for the data flow designer. Sequence numbers are fixed per call
    /// site, not per loop pass, which is how Blazor's diff matches old and new frames; renumbering
    /// them or reusing one at two sites lets the diff pair unrelated elements and lose focus or
    /// input state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The root div holds every region of the designer. The only siblings after it are the menu
        // backdrop and the style block, which are written after the root closes at the end of the
        // method. The root's position: relative in the style sheet is what anchors the absolutely
        // placed log overlay and dialog overlays inside it.
        builder.OpenElement(0, "div");
        // Root class list: the theme class picks one block of CSS custom properties from the style
        // sheet at the end of this method, and the fullscreen class switches the root to a fixed,
        // viewport-filling layer.
        builder.AddAttribute(1, "class", $"evnobex-df {_themeClass} {(_isFullscreen ? "evnobex-df-fullscreen" : "")}");
        // The height declaration is dropped when Height is null or empty, so the root sizes from
        // its content; Style is appended last, so a caller's declarations in it override width and
        // height.
        builder.AddAttribute(2, "style", $"width: {Width}; {(string.IsNullOrEmpty(Height) ? "" : $"height: {Height};")} {Style}");
        // Unmatched caller attributes go onto the root after class and style; if they contain
        // class or style, the later value replaces the computed one.
        builder.AddMultipleAttributes(3, _extraAttributes);

        // ── Header ──
        builder.OpenElement(4, "div");
        // The header is a flex row with space-between, so the left group holding the File menu and
        // the toolbar holding Log and Fullscreen are pushed to opposite ends. flex-shrink: 0 in
        // the style sheet keeps the header at full height when the body grows.
        builder.AddAttribute(5, "class", "evnobex-df-header");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "evnobex-df-header-left");
        // The wrapper is position: relative in the style sheet. The absolutely placed dropdown
        // opened inside it therefore anchors at top: 100%, just under the File button, rather than
        // to the root.
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "evnobex-df-menu-wrapper");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "evnobex-df-btn evnobex-df-btn-menu");
        // ToggleFileMenu is the click handler. Both the dropdown below and the full-screen
        // backdrop after the root are rendered from _fileMenuOpen, so whatever that handler sets
        // there drives both on the next render.
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFileMenu));
        // Stopping propagation here keeps the click that opens the menu from also bubbling to
        // outer handlers and closing it again at once.
        builder.AddEventStopPropagationAttribute(13, "onclick", true);
        // Strings added through AddContent become escaped text nodes, while AddMarkupContent
        // strings are inserted as raw HTML. That is why label texts go through AddContent, and the
        // fixed entity snippets and whitespace go through markup frames.
        builder.AddContent(14, L("DataFlow_File", "File"));
        // The markup frame carries the entity together with literal newline and indentation
        // whitespace. The browser collapses such whitespace, so it affects spacing by at most one
        // space, but it still takes its own sequence number in the diff.
        builder.AddMarkupContent(15, " &#x25BE;\n                ");
        builder.CloseElement();
        // The dropdown is only in the tree while the menu is open. Any click inside it closes it
        // through the handler on the dropdown div, after the item's own handler has run.
        if (_fileMenuOpen)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "evnobex-df-menu-dropdown");
            // A click on a menu item runs the item's EventCallback and then this one as the event
            // bubbles. That is two callbacks for one click, and each asks the component to render
            // again. This lambda only assigns the field.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _fileMenuOpen = false));
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "evnobex-df-menu-item");
            // NewFlowWithConfirm is wired here. The confirmation overlay near the end of the
            // method is rendered whenever _confirmDialog is not null, so any handler that fills
            // that field shows the dialog on the next render.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewFlowWithConfirm));
            // New Flow is disabled in read-only mode. Import JSON further down has no disabled
            // attribute, so it stays clickable even when ReadOnly is set.
            builder.AddAttribute(22, "disabled", ReadOnly);
            builder.AddMarkupContent(23, "\n                            &#x2795; ");
            builder.AddContent(24, L("DataFlow_NewFlow", "New Flow"));
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n                        ");
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "class", "evnobex-df-menu-item");
            // SaveCurrentFlow runs from the item's own callback. The dropdown's handler then
            // clears _fileMenuOpen whether or not the save has finished, so the menu does not wait
            // on the save.
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveCurrentFlow));
            // Save and Export need an active flow; with none selected both buttons are greyed out.
            builder.AddAttribute(29, "disabled", _activeFlow == null);
            builder.AddMarkupContent(30, "\n                            &#x1F4BE; ");
            builder.AddContent(31, L("DataFlow_Save", "Save"));
            builder.CloseElement();
            // The separator is plain markup with no handler. It divides New Flow and Save from
            // Export and Import, and the menu-sep rule in the style sheet draws it as a one-pixel
            // line in the border colour.
            builder.AddMarkupContent(32, "\n                        <div class=\"evnobex-df-menu-sep\"></div>\n                        ");
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "class", "evnobex-df-menu-item");
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCurrentFlow));
            // A bool passed to AddAttribute leaves the attribute out entirely when false and
            // writes it when true. This matters for disabled, because the browser treats the
            // attribute as present whatever its text, so disabled="false" would still disable the
            // button.
            builder.AddAttribute(36, "disabled", _activeFlow == null);
            builder.AddMarkupContent(37, "\n                            &#x1F4E4; ");
            builder.AddContent(38, L("DataFlow_Export", "Export JSON"));
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n                        ");
            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "class", "evnobex-df-menu-item");
            // ImportFlow is the only menu item with no disabled attribute. It is clickable whether
            // or not a flow is active.
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportFlow));
            builder.AddMarkupContent(43, "\n                            &#x1F4E5; ");
            builder.AddContent(44, L("DataFlow_Import", "Import JSON"));
            builder.CloseElement();
            // This close ends the dropdown div. It must stay inside the _fileMenuOpen block so
            // that it pairs with the open at sequence 16; outside it, the menu wrapper would be
            // closed early on renders where the menu is shut.
            builder.CloseElement();
        }
        // These closes end the menu wrapper and the left header group. Every Close must match an
        // Open in order, or the rest of the tree nests in the wrong parent.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n        ");
        // The toolbar holds only the Log and Fullscreen toggles. Run, Stop and Fit are drawn on
        // the canvas overlay instead. flex-wrap in the style sheet lets these buttons wrap when
        // the header is narrow.
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "evnobex-df-toolbar");
        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "class", "evnobex-df-btn");
        // The log overlay is rendered from _showLogPanel. The overlay's own × button sets that
        // field to false directly, so ToggleLogPanel is one of two ways the panel closes.
        builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleLogPanel));
        builder.AddAttribute(51, "title", L("DataFlow_FlowLog", "Flow Log"));
        builder.AddMarkupContent(52, "\n                &#x1F4CB; ");
        builder.AddContent(53, L("DataFlow_Log", "Log"));
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n            ");
        builder.OpenElement(55, "button");
        builder.AddAttribute(56, "class", "evnobex-df-btn");
        // _isFullscreen, which this handler controls, is read in several places. It sets the root
        // class, lifts the sidebar height cap, and switches the flow list and palette classes. One
        // flag therefore switches all of them on the next render.
        builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFullscreen));
        // The title changes with the mode, and the label under it switches at the same time, so
        // the button always names the mode it will switch to.
        builder.AddAttribute(58, "title", _isFullscreen ? L("DataFlow_BackToWindowed", "Back to windowed mode") : L("DataFlow_Fullscreen", "Fullscreen"));
        // The two spans have different sequence numbers, 59 and 62. Switching modes therefore
        // makes the diff remove one span and insert the other, rather than patching its text in
        // place.
        if (_isFullscreen)
        {
            builder.OpenElement(59, "span");
            builder.AddContent(60, "↩ ");
            builder.AddContent(61, L("DataFlow_WindowMode", "Window Mode"));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(62, "span");
            builder.AddContent(63, "⛶ ");
            builder.AddContent(64, L("DataFlow_Fullscreen", "Fullscreen"));
            builder.CloseElement();
        }
        // These three closes end the fullscreen button, the toolbar and the header, in that order.
        // After them the next open starts the body as a sibling of the header inside the root.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(65, "\n\n    ");

        // ── Body ──
        builder.OpenElement(66, "div");
        // The body is a flex row of five children: sidebar, left handle, canvas container, right
        // handle and properties panel. The canvas container has flex: 1, so it takes whatever
        // width the other four leave. min-height: 0 lets the body shrink inside the column-flex
        // root, instead of forcing it taller.
        builder.AddAttribute(67, "class", "evnobex-df-body");

        // Left sidebar
        builder.OpenElement(68, "div");
        // The sidebar is a scrolling flex column with flex-shrink: 0. The fixed width set below is
        // not reduced when the canvas needs room.
        builder.AddAttribute(69, "class", "evnobex-df-sidebar");
        // The sidebar is fixed at the dragged width: equal width and min-width keep flex from
        // shrinking it. In fullscreen its height cap is removed.
        builder.AddAttribute(70, "style", $"width: {_sidebarWidth}px; min-width: {_sidebarWidth}px;\n             {(_isFullscreen ? "max-height: none;" : "")}");
        // The minimap panel is capped at 160px tall by CSS, and the canvas inside is sized to
        // 110px tall by CSS. No width or height attribute is written for this canvas here.
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "evnobex-df-panel evnobex-df-minimap-panel");
        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "evnobex-df-panel-header");
        builder.AddContent(75, L("DataFlow_Minimap", "Minimap"));
        builder.CloseElement();
        builder.AddMarkupContent(76, "\n                ");
        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "evnobex-df-minimap-container");
        builder.OpenElement(79, "canvas");
        builder.AddAttribute(80, "class", "evnobex-df-minimap-canvas");
        // The minimap canvas is captured for later drawing; the reference only holds a value after
        // this element has rendered once.
        builder.AddElementReferenceCapture(81, reference => _minimapRef = reference);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(82, "\n\n            \n            ");

        // Flow list
        builder.OpenElement(83, "div");
        // The Data Flows panel is always rendered, in read-only mode too. Selecting a flow from it
        // stays possible when editing controls are hidden.
        builder.AddAttribute(84, "class", "evnobex-df-panel");
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "evnobex-df-panel-header");
        builder.AddContent(87, L("DataFlow_DataFlows", "Data Flows"));
        builder.CloseElement();
        builder.AddMarkupContent(88, "\n                ");
        builder.OpenElement(89, "div");
        // In windowed mode the list scrolls within 200px. The full class sets max-height: none in
        // fullscreen, matching the sidebar's own height cap being lifted at the same time.
        builder.AddAttribute(90, "class", $"evnobex-df-flow-list {(_isFullscreen ? "evnobex-df-flow-list-full" : "")}");
        // One row per flow. The active row is found by Id, not by object identity, so it stays
        // highlighted after the active flow is replaced with an equal-Id copy.
        foreach (var flow in _flows)
        {
            builder.OpenElement(91, "div");
            // With no active flow the right side of the comparison is null. A row is then marked
            // active only if its own Id also compares equal to null.
            builder.AddAttribute(92, "class", $"evnobex-df-flow-item {(flow.Id == _activeFlow?.Id ? "active" : "")}");
            // The lambda captures the foreach variable. In C# each pass gets a fresh variable, so
            // each row selects its own flow.
            builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectFlow(flow)));
            builder.OpenElement(94, "span");
            builder.AddAttribute(95, "class", "evnobex-df-flow-icon");
            // Filled dot for enabled flows, hollow for disabled ones.
            builder.AddContent(96, flow.IsEnabled ? "●" : "○");
            builder.CloseElement();
            builder.AddMarkupContent(97, "\n                            ");
            builder.OpenElement(98, "span");
            builder.AddAttribute(99, "class", "evnobex-df-flow-label");
            // A double-click is preceded by two click events that bubble to the row. The row's
            // onclick has therefore already selected this flow by the time StartRenamingFlow runs
            // for it.
            builder.AddAttribute(100, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartRenamingFlow(flow)));
            builder.AddContent(101, flow.Name);
            builder.CloseElement();
            builder.AddMarkupContent(102, "\n                            ");
            builder.OpenElement(103, "span");
            builder.AddAttribute(104, "class", "evnobex-df-flow-steps");
            // The step count is written as a number through AddContent. With the space and the
            // label after it, a flow with 3 steps reads "3 steps", and the same label follows
            // every count, one included.
            builder.AddContent(105, flow.Steps.Count);
            builder.AddContent(106, " ");
            builder.AddContent(107, L("DataFlow_Steps", "steps"));
            builder.CloseElement();
            // The rows carry no key. When flows are added or removed, the diff matches row
            // elements by position and updates their text and handlers in place.
            builder.CloseElement();
        }
        // The empty hint goes inside the same list container, after the loop, so it takes the
        // place of the rows when the list is empty.
        if (_flows.Count == 0)
        {
            // The hint is inside the list container, so the container and its max-height rules
            // render whether or not there are flows.
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "evnobex-df-empty");
            builder.AddContent(110, L("DataFlow_NoFlowsDefined", "No flows defined"));
            builder.CloseElement();
        }
        // The first close ends the list container and the second the Data Flows panel. The empty
        // hint above sits inside the first, as a child of the list.
        builder.CloseElement();
        builder.CloseElement();

        // Connector palette
        if (!ReadOnly)
        {
            // The whole Connectors panel, including the two router items, is skipped in read-only
            // mode. Neither a click nor a drag from the sidebar can then add a step.
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "evnobex-df-panel");
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "evnobex-df-panel-header");
            builder.AddContent(115, L("DataFlow_Connectors", "Connectors"));
            builder.CloseElement();
            builder.AddMarkupContent(116, "\n                    ");
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", $"evnobex-df-connector-palette {(_isFullscreen ? "evnobex-df-palette-full" : "")}");
            // The id is suffixed with _componentId. Palettes of different designer instances get
            // distinct ids as long as each instance holds a different value there.
            builder.AddAttribute(119, "id", $"palette-{_componentId}");
            // Router is left out of the generated items because it needs a mode; the two router
            // entries after this loop add it as Split and as Merge.
            foreach (var ct in Enum.GetValues<ConnectorType>().Where(c => c != ConnectorType.Router))
            {
                // Enum.GetValues returns members in ascending order of their underlying values.
                // The palette therefore lists types in that order, Router skipped, and a new
                // member of ConnectorType appears here without any change to this method.
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "evnobex-df-palette-item");
                // draggable is an enumerated HTML attribute, not a boolean one. It is given as the
                // string "true" so the browser lets the item start a drag.
                builder.AddAttribute(122, "draggable", "true");
                // Clicking calls AddStep with the same ct that the drag handler receives. Each
                // pass of the loop gets a fresh ct, as in the flow list, so every item adds its
                // own type.
                builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddStep(ct)));
                // A drag only records the chosen type here; the step is created when the drop
                // lands on the canvas.
                builder.AddAttribute(124, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => OnPaletteDragStart(ct)));
                // During a drag, the drop event fires on the canvas container before dragend fires
                // on this item. On a successful drop, OnCanvasDrop therefore runs before
                // OnPaletteDragEnd.
                builder.AddAttribute(125, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, OnPaletteDragEnd));
                // The tooltip ends with the raw enum name, for example Database. That name comes
                // from interpolating ct, not from the GetConnectorLabel text shown beside the
                // icon.
                builder.AddAttribute(126, "title", $"{L("DataFlow_DragOrClick", "Drag onto canvas or click to add")} {ct}");
                builder.OpenElement(127, "canvas");
                builder.AddAttribute(128, "class", "evnobex-df-palette-icon");
                // The lower-cased type name is the key a client-side drawing routine can use to
                // paint this icon; the router entries write their own keys by hand.
                builder.AddAttribute(129, "data-icon", ct.ToString().ToLower());
                // The width and height attributes set the canvas drawing buffer to 28 by 28. This
                // matches the 28px size in the palette-icon CSS rule, so one buffer pixel maps to
                // one CSS pixel.
                builder.AddAttribute(130, "width", "28");
                builder.AddAttribute(131, "height", "28");
                builder.CloseElement();
                builder.AddMarkupContent(132, "\n                                ");
                builder.OpenElement(133, "span");
                // GetConnectorLabel supplies the visible name for each type. The same method
                // labels the options in the connector picker of the port panel.
                builder.AddContent(134, GetConnectorLabel(ct));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Split router
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "evnobex-df-palette-item");
            builder.AddAttribute(137, "draggable", "true");
            // A click passes the mode straight to AddRouterStep. Click-added routers get Split or
            // Merge without the drag fields being involved.
            builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddRouterStep(RouterMode.Split)));
            // Split drag goes through the shared drag-start handler with just the Router type,
            // unlike Merge below, which also sets the router mode itself.
            builder.AddAttribute(139, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => OnPaletteDragStart(ConnectorType.Router)));
            builder.AddAttribute(140, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, OnPaletteDragEnd));
            builder.AddAttribute(141, "title", L("DataFlow_SplitRouterTooltip", "1 input → 2 outputs by condition"));
            // The router icons are raw markup with the same class and size as the generated
            // canvases. Being markup frames, they are compared to the previous render as whole
            // strings and replaced only if the string changes.
            builder.AddMarkupContent(142, "<canvas class=\"evnobex-df-palette-icon\" data-icon=\"router\" width=\"28\" height=\"28\"></canvas>\n                            ");
            builder.OpenElement(143, "span");
            builder.AddContent(144, L("DataFlow_SplitRouter", "Split Router"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(145, "\n                        \n                        ");

            // Merge router
            builder.OpenElement(146, "div");
            builder.AddAttribute(147, "class", "evnobex-df-palette-item");
            builder.AddAttribute(148, "draggable", "true");
            builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddRouterStep(RouterMode.Merge)));
            // Merge drag sets both fields inline, so a drop can tell a merge router from a split
            // one.
            builder.AddAttribute(150, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () =>
            {
                _draggingConnectorType = ConnectorType.Router;
                _draggingRouterMode = RouterMode.Merge;
            }));
            // All palette items, generated or router, share OnPaletteDragEnd. Every drag that
            // starts here ends through the same handler, whichever way it started.
            builder.AddAttribute(151, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, OnPaletteDragEnd));
            builder.AddAttribute(152, "title", L("DataFlow_MergeRouterTooltip", "2 inputs → 1 output (merge streams)"));
            // The merge icon uses its own data-icon key. The two router items can then carry
            // different icons while both create Router steps.
            builder.AddMarkupContent(153, "<canvas class=\"evnobex-df-palette-icon\" data-icon=\"routermerge\" width=\"28\" height=\"28\"></canvas>\n                            ");
            builder.OpenElement(154, "span");
            builder.AddContent(155, L("DataFlow_MergeRouter", "Merge Router"));
            builder.CloseElement();
            builder.CloseElement();
            // These two closes end the palette list and the palette panel. They belong inside the
            // ReadOnly check; moving them out would unbalance the tree when the palette is hidden.
            builder.CloseElement();
            builder.CloseElement();
        }
        // Closes the sidebar, which is opened whether or not the palette is shown.
        builder.CloseElement();
        builder.AddMarkupContent(156, "\n\n        \n        ");

        // Left resize handle
        builder.OpenElement(157, "div");
        // Two CSS classes are combined here. The shared handle class gives a 4px column with a
        // col-resize cursor that turns the accent colour on hover, and the left class tells it
        // apart from the right handle.
        builder.AddAttribute(158, "class", "evnobex-df-resize-handle evnobex-df-resize-left");
        // Only mousedown is wired on the handle. The sidebar width is read from _sidebarWidth at
        // render time, so a resize shows once that field changes and the component renders again.
        builder.AddAttribute(159, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, OnLeftResizeStart));
        // Stops the mousedown that starts a resize from reaching the canvas or other handlers
        // underneath.
        builder.AddEventStopPropagationAttribute(160, "onmousedown", true);
        builder.CloseElement();
        builder.AddMarkupContent(161, "\n\n        \n        ");

        // Canvas area
        builder.OpenElement(162, "div");
        // The container is position: relative and clips overflow. The overlay toolbar and the
        // placeholder are absolutely placed inside it, on top of the canvas element.
        builder.AddAttribute(163, "class", "evnobex-df-canvas-container");
        // The shown drag-start code stores the chosen type in component fields, not in drag data;
        // the Merge item sets _draggingConnectorType and _draggingRouterMode itself. Component
        // state is therefore what links a palette drag to this drop.
        builder.AddAttribute(164, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnCanvasDrop));
        builder.AddAttribute(165, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, OnCanvasDragOver));
        // Preventing the default on dragover is what marks the container as a drop target; without
        // it the browser never fires ondrop and palette drags land nowhere.
        builder.AddEventPreventDefaultAttribute(166, "ondragover", true);
        // In CSS the overlay has pointer-events: none, and its direct children turn pointer events
        // back on. Only the title block and the toolbar catch clicks; the gradient area between
        // them passes clicks through to the canvas.
        builder.OpenElement(167, "div");
        builder.AddAttribute(168, "class", "evnobex-df-canvas-overlay-top");
        builder.OpenElement(169, "div");
        builder.AddAttribute(170, "class", "evnobex-df-canvas-title");
        builder.AddMarkupContent(171, "<span class=\"evnobex-df-logo\">&#x2B95;</span>\n                    ");
        builder.OpenElement(172, "span");
        builder.AddAttribute(173, "class", "evnobex-df-title-text");
        builder.AddContent(174, L("DataFlow_Designer", "Data Flow Designer"));
        builder.CloseElement();
        // With no active flow, the title shows only the designer name, with neither the flow name
        // nor the inline rename input after it.
        if (_activeFlow != null)
        {
            // Two ways to rename: this inline input is shown while _isRenamingFlow is set, the
            // dialog further down while _isRenamingFlowDialog is set.
            if (_isRenamingFlow)
            {
                builder.OpenElement(175, "input");
                builder.AddAttribute(176, "type", "text");
                builder.AddAttribute(177, "class", "evnobex-df-rename-input");
                // The value attribute is written from _renameValue on every render. The oninput
                // handler below keeps that field equal to the typed text, so a render during
                // editing does not restore an older name.
                builder.AddAttribute(178, "value", _renameValue);
                // Every keystroke updates _renameValue, so blur and Enter commit what was last
                // typed even though the input is not two-way bound.
                builder.AddAttribute(179, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _renameValue = e.Value?.ToString() ?? ""));
                // Losing focus commits the rename; OnRenameKeyDown handles the keys.
                builder.AddAttribute(180, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CommitFlowRename));
                // OnRenameKeyDown receives every key press in the inline input. Blur commits
                // through CommitFlowRename, the handler the rename dialog's Rename button also
                // calls.
                builder.AddAttribute(181, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnRenameKeyDown));
                // The one-argument AddAttribute overload adds autofocus as a boolean attribute
                // with a true value, so the attribute is present with no text.
                builder.AddAttribute(182, "autofocus");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(183, "span");
                builder.AddAttribute(184, "class", "evnobex-df-flow-name");
                // The null check above guarantees _activeFlow when the handler is built.
                builder.AddAttribute(185, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartRenamingFlow(_activeFlow)));
                // The dash markup sits inside the same span as the name. Double-clicking the dash
                // therefore starts a rename just as double-clicking the name does.
                builder.AddMarkupContent(186, "\n                                — ");
                builder.AddContent(187, _activeFlow.Name);
                builder.CloseElement();
            }
        }
        // This close ends the title block. The canvas toolbar opened next is its sibling, and
        // space-between on the overlay pushes the toolbar to the right edge.
        builder.CloseElement();
        builder.AddMarkupContent(188, "\n                ");
        builder.OpenElement(189, "div");
        builder.AddAttribute(190, "class", "evnobex-df-canvas-toolbar");
        // Run and Stop are hidden in read-only mode; Fit stays because it only changes the view.
        if (!ReadOnly)
        {
            builder.OpenElement(191, "button");
            builder.AddAttribute(192, "class", "evnobex-df-btn evnobex-df-btn-run");
            // ExecuteFlowAsync may be asynchronous. The EventCallback renders once when the
            // handler returns its task and again when that task finishes, so a flag set before the
            // first await shows in the first of those renders.
            builder.AddAttribute(193, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteFlowAsync));
            // Run stays disabled while a flow is executing, so a second run cannot start until the
            // first ends or is stopped.
            builder.AddAttribute(194, "disabled", _activeFlow == null || _isExecuting);
            builder.AddAttribute(195, "title", L("DataFlow_RunFlow", "Run Flow"));
            builder.AddMarkupContent(196, "\n                            &#x25B6; ");
            builder.AddContent(197, L("DataFlow_Run", "Run"));
            builder.CloseElement();
            // Stop is rendered only while _isExecuting is true, and it carries no disabled
            // attribute. It stays clickable for the whole run.
            if (_isExecuting)
            {
                builder.OpenElement(198, "button");
                builder.AddAttribute(199, "class", "evnobex-df-btn evnobex-df-btn-stop");
                // CancelFlowAsync is wired like ExecuteFlowAsync. Both go through EventCallback,
                // so the toolbar renders again when the cancel task completes.
                builder.AddAttribute(200, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelFlowAsync));
                builder.AddAttribute(201, "title", L("DataFlow_Stop", "Stop"));
                builder.AddMarkupContent(202, "\n                                &#x23F9; ");
                builder.AddContent(203, L("DataFlow_Stop", "Stop"));
                builder.CloseElement();
            }
        }
        // Fit is outside the ReadOnly check and is never disabled. It is rendered even when no
        // flow is active.
        builder.OpenElement(204, "button");
        builder.AddAttribute(205, "class", "evnobex-df-btn");
        builder.AddAttribute(206, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FitCanvasToView));
        builder.AddAttribute(207, "title", L("DataFlow_FitToView", "Fit to View"));
        builder.AddMarkupContent(208, "&#x1F50D; ");
        builder.AddContent(209, L("DataFlow_Fit", "Fit"));
        builder.CloseElement();
        // These two closes end the canvas toolbar and then the whole overlay row. The canvas
        // element that follows is a sibling of the overlay, not inside it.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(210, "\n\n            ");
        // The canvas fills its container through CSS. Its drawing buffer size is not set by any
        // attribute here.
        builder.OpenElement(211, "canvas");
        builder.AddAttribute(212, "class", "evnobex-df-canvas");
        // The main diagram canvas; like the minimap, its reference is set only after the first
        // render.
        builder.AddElementReferenceCapture(213, reference => _canvasRef = reference);
        builder.CloseElement();
        // The placeholder sits on top of the canvas with pointer-events turned off, so it does not
        // block clicks on the canvas.
        if (_activeFlow == null)
        {
            // The placeholder is centred with absolute positioning and a translate. It appears
            // only when _activeFlow is null, so selecting a flow removes it on the next render.
            builder.OpenElement(214, "div");
            builder.AddAttribute(215, "class", "evnobex-df-canvas-placeholder");
            builder.OpenElement(216, "p");
            builder.AddContent(217, L("DataFlow_SelectOrCreate", "Select a flow from the list or create a new one"));
            builder.CloseElement();
            builder.CloseElement();
        }
        // This close ends the canvas container. The canvas, the overlay and the placeholder all
        // sit inside it.
        builder.CloseElement();
        builder.AddMarkupContent(218, "\n\n        \n        ");

        // Right resize handle
        var hasSelection = _selectedStep != null || _selectedConnection != null;
        // The right handle stays in the tree even with nothing selected; the hidden class only
        // sets display: none. The body keeps its five children on every render.
        builder.OpenElement(219, "div");
        builder.AddAttribute(220, "class", $"evnobex-df-resize-handle evnobex-df-resize-right {(hasSelection ? "" : "hidden")}");
        builder.AddAttribute(221, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, OnRightResizeStart));
        builder.AddEventStopPropagationAttribute(222, "onmousedown", true);
        builder.CloseElement();
        builder.AddMarkupContent(223, "\n\n        \n        ");

        // Properties panel
        builder.OpenElement(224, "div");
        // Without the open class, CSS gives the panel width 0 and hidden overflow. With a
        // selection, the open class makes it a flex column with visible overflow, and the width
        // transition in CSS animates the change.
        builder.AddAttribute(225, "class", $"evnobex-df-properties {(hasSelection ? "open" : "")}");
        // Like the sidebar, the panel uses the same value for width and min-width, so flex cannot
        // squeeze it. With no selection the style attribute is an empty string, and the CSS zero
        // width applies.
        builder.AddAttribute(226, "style", hasSelection ? $"width: {_propsWidth}px; min-width: {_propsWidth}px;" : "");
        // A selected connection takes precedence: when both a connection and a step are set, the
        // mapping panel is shown and the step properties are not.
        if (_selectedConnection != null)
        {
            // RenderMappingPanel's result is inserted as a child content region under sequence
            // 227. Its own frames are diffed inside that region, separately from the step branch
            // below.
            builder.AddContent(227, RenderMappingPanel());
        }
        else if (_selectedStep != null)
        {
            builder.OpenElement(228, "div");
            builder.AddAttribute(229, "class", "evnobex-df-panel-header");
            builder.AddContent(230, L("DataFlow_StepProperties", "Step Properties"));
            builder.AddMarkupContent(231, "\n                    ");
            builder.OpenElement(232, "button");
            builder.AddAttribute(233, "class", "evnobex-df-btn-close");
            // The × only calls DeselectStep. If that leaves both _selectedStep and
            // _selectedConnection null, hasSelection is false on the next render, and the panel
            // and the right handle collapse together.
            builder.AddAttribute(234, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeselectStep));
            builder.AddContent(235, "×");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(236, "\n                ");
            // prop-body is the scrolling area of the panel: flex: 1 with min-height: 0 and
            // overflow-y: auto. Long port configurations scroll here while the header stays in
            // place.
            builder.OpenElement(237, "div");
            builder.AddAttribute(238, "class", "evnobex-df-prop-body");

            // Name
            builder.OpenElement(239, "div");
            builder.AddAttribute(240, "class", "evnobex-df-prop-group");
            builder.OpenElement(241, "label");
            builder.AddContent(242, L("DataFlow_Name", "Name"));
            builder.CloseElement();
            builder.AddMarkupContent(243, "\n                        ");
            builder.OpenElement(244, "input");
            builder.AddAttribute(245, "type", "text");
            // The value is taken from the stored step name on each render. Text typed but not yet
            // committed by change can be overwritten if a render sends a different value.
            builder.AddAttribute(246, "value", _selectedStep.Name);
            // The name is pushed on change, which fires on blur or Enter, not on every keystroke.
            builder.AddAttribute(247, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateStepName(e.Value?.ToString() ?? string.Empty)));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(248, "\n                    ");

            // Enabled
            builder.OpenElement(249, "div");
            builder.AddAttribute(250, "class", "evnobex-df-prop-group");
            builder.OpenElement(251, "label");
            builder.AddContent(252, L("DataFlow_Enabled", "Enabled"));
            builder.CloseElement();
            builder.AddMarkupContent(253, "\n                        ");
            builder.OpenElement(254, "div");
            builder.AddAttribute(255, "class", "evnobex-df-enabled-row");
            builder.OpenElement(256, "input");
            builder.AddAttribute(257, "type", "checkbox");
            // Blazor applies checked as the element's property from the bool, so the box reflects
            // IsEnabled on every render, not only when first created.
            builder.AddAttribute(258, "checked", _selectedStep.IsEnabled);
            // The checkbox sends its checked state as a value; anything that does not parse as
            // true counts as false.
            builder.AddAttribute(259, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateStepEnabled(bool.TryParse(e.Value?.ToString(), out var enabled) && enabled)));
            builder.CloseElement();
            builder.AddMarkupContent(260, "\n                            ");
            builder.OpenElement(261, "span");
            // The badge reads the stored IsEnabled, not the live checkbox. It changes only once
            // UpdateStepEnabled has run and the panel renders again.
            builder.AddAttribute(262, "class", $"evnobex-df-enabled-badge {(_selectedStep.IsEnabled ? "on" : "off")}");
            builder.AddContent(263, _selectedStep.IsEnabled ? L("DataFlow_Active", "Active") : L("DataFlow_Disabled", "Disabled"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(264, "\n                    ");

            // Type
            builder.OpenElement(265, "div");
            builder.AddAttribute(266, "class", "evnobex-df-prop-group");
            builder.OpenElement(267, "label");
            builder.AddContent(268, L("DataFlow_Type", "Type"));
            builder.CloseElement();
            builder.AddMarkupContent(269, "\n                        ");
            builder.OpenElement(270, "span");
            builder.AddAttribute(271, "class", "evnobex-df-prop-value");
            // AddContent with an object writes its ToString result. An enum StepType therefore
            // shows its member name, for example Router.
            builder.AddContent(272, _selectedStep.StepType);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(273, "\n\n                    \n                    ");

            // Port tabs
            builder.OpenElement(274, "div");
            // The tabs row is rendered for every selected step, even one with no ports. In that
            // case it is an empty strip with only its bottom border.
            builder.AddAttribute(275, "class", "evnobex-df-port-tabs");
            // One tab per port of the step. The active tab is kept as a port id; until a tab is
            // clicked it is the step's first IN port.
            var activePort = _selectedStep.Ports.FirstOrDefault(p => p.Id == _activePortTab)
                ?? _selectedStep.Ports.FirstOrDefault(p => p.Direction == PortDirection.In);
            // If _activePortTab matches no port and the step has no In port, activePort is null.
            // The tabs still render with none marked active, and the whole port panel below is
            // skipped.
            foreach (var port in _selectedStep.Ports)
            {
                // A null result from GetPortConnectionInfo means the port has no connection, and
                // the arrow text is left out of the tab. The same call is made again for the
                // active port below.
                var connInfo = GetPortConnectionInfo(_selectedStep.Id, port);
                var isActive = port.Id == activePort?.Id;
                // A port counts as configured when it has any Config at all. The configured class
                // adds a small accent dot after the tab label through a CSS ::after rule.
                var isConfigured = port.Config != null;
                builder.OpenElement(276, "button");
                builder.AddAttribute(277, "class", $"evnobex-df-port-tab {(isActive ? "active" : "")} {(isConfigured ? "configured" : "")}");
                // This is a field assignment with no extra call; the EventCallback makes the
                // component re-render after the click.
                builder.AddAttribute(278, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activePortTab = port.Id));
                builder.OpenElement(279, "span");
                // The direction name is lower-cased to pick a CSS class. In, Out and Error map to
                // the in, out and error rules, each with its own colour; a direction with any
                // other name gets no matching rule.
                builder.AddAttribute(280, "class", $"evnobex-df-port-dir-{port.Direction.ToString().ToLower()}");
                // The enum name is written as it is, and the CSS text-transform on those classes
                // shows it upper-cased, so In appears as IN.
                builder.AddContent(281, port.Direction);
                builder.CloseElement();
                if (connInfo != null)
                {
                    builder.OpenElement(282, "span");
                    builder.AddAttribute(283, "class", "evnobex-df-port-tab-conn");
                    builder.AddContent(284, "→ ");
                    builder.AddContent(285, connInfo);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // Active port panel
            if (activePort != null)
            {
                builder.OpenElement(286, "div");
                builder.AddAttribute(287, "class", "evnobex-df-port-panel");
                builder.OpenElement(288, "div");
                builder.AddAttribute(289, "class", "evnobex-df-port-status-row");
                // connectedTo is fetched again for the active port rather than reused from the tab
                // loop. isConnected keeps the result for the test-button check after the if/else.
                var connectedTo = GetPortConnectionInfo(_selectedStep.Id, activePort);
                var isConnected = connectedTo != null;
                if (connectedTo != null)
                {
                    builder.OpenElement(290, "input");
                    builder.AddAttribute(291, "type", "checkbox");
                    // The port checkbox shows activePort.IsEnabled. As with the step checkbox,
                    // TogglePort receives false for any value that does not parse as true.
                    builder.AddAttribute(292, "checked", activePort.IsEnabled);
                    // The enable toggle is only offered for ports that have a connection.
                    builder.AddAttribute(293, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => TogglePort(activePort.Id, bool.TryParse(e.Value?.ToString(), out var enabled) && enabled)));
                    // These tooltip texts are fixed English strings, unlike most labels here,
                    // which are passed through L with a key and a default text.
                    builder.AddAttribute(294, "title", activePort.IsEnabled ? "Disable port" : "Enable port");
                    builder.CloseElement();
                    builder.AddMarkupContent(295, "\n                                    ");
                    builder.OpenElement(296, "span");
                    builder.AddAttribute(297, "class", "evnobex-df-port-connected");
                    // The tooltip carries the full connection text. The CSS on this span cuts the
                    // visible text with an ellipsis when it does not fit.
                    builder.AddAttribute(298, "title", $"Connected to {connectedTo}");
                    builder.AddContent(299, "→ ");
                    builder.AddContent(300, connectedTo);
                    builder.CloseElement();
                }
                else
                {
                    // The empty dot and the not-connected label replace the checkbox. An
                    // unconnected port cannot be enabled or disabled from this panel.
                    builder.AddMarkupContent(301, "<span class=\"evnobex-df-port-dot-empty\">&#x25CB;</span>\n                                    ");
                    builder.OpenElement(302, "span");
                    builder.AddAttribute(303, "class", "evnobex-df-port-unconnected");
                    builder.AddContent(304, L("DataFlow_NotConnected", "not connected"));
                    builder.CloseElement();
                }
                // The test button needs three things: a connection, HasTestableConnection for the
                // step, and an enabled port.
                if (isConnected && HasTestableConnection(_selectedStep) && activePort.IsEnabled)
                {
                    builder.OpenElement(305, "button");
                    builder.AddAttribute(306, "class", "evnobex-df-btn evnobex-df-btn-port-test");
                    // activePort is a local of this render. The lambda keeps the port object that
                    // was active when the button was built, not whatever tab is active later.
                    builder.AddAttribute(307, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TestPortAsync(activePort)));
                    // While a test for this port is running the button is disabled and shows a
                    // spinner, so a second test cannot start for the same port.
                    builder.AddAttribute(308, "disabled", _testingPortId == activePort.Id);
                    builder.AddAttribute(309, "title", $"Test {activePort.Direction} port");
                    // Three states share the button: a spinner while this port is under test, a
                    // tick or cross once a result is stored, and the plain Test label otherwise.
                    if (_testingPortId == activePort.Id)
                    {
                        builder.AddMarkupContent(310, "<span class=\"evnobex-df-spinner\"></span>");
                    }
                    else if (_portTestResults.TryGetValue(activePort.Id, out var lastResult))
                    {
                        builder.OpenElement(311, "span");
                        // Item1 of the stored result tuple is the success flag and picks green or
                        // red; Item2, used below, is the error text.
                        builder.AddAttribute(312, "style", $"color: {(lastResult.Item1 ? "#66bb6a" : "#ef5350")}");
                        builder.AddContent(313, lastResult.Item1 ? "✔" : "✘");
                        builder.CloseElement();
                    }
                    else
                    {
                        // With no stored result and no test running, the button shows the Test
                        // label. That is its state for a port never tested.
                        builder.OpenElement(314, "span");
                        builder.AddContent(315, L("DataFlow_Test", "Test"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                // This close ends the status row. The connector picker, configuration area and
                // test result that follow sit below it inside the port panel.
                builder.CloseElement();

                // Connector selection
                if (!ReadOnly && activePort.Direction != PortDirection.Error)
                {
                    // An Error port gets no picker. Further down it shows connector properties
                    // only if it already has a Config, and it never shows the no-configuration
                    // hint.
                    var stepType = _selectedStep.StepType;
                    // Filter and Router steps get no connector picker either; their ports are
                    // shown through the filter and router branches below.
                    if (stepType != ConnectorType.Filter && stepType != ConnectorType.Router)
                    {
                        builder.OpenElement(316, "div");
                        builder.AddAttribute(317, "class", "evnobex-df-prop-group");
                        builder.OpenElement(318, "label");
                        builder.AddContent(319, L("DataFlow_Connector", "Connector"));
                        builder.CloseElement();
                        builder.AddMarkupContent(320, "\n                                    ");
                        builder.OpenElement(321, "select");
                        // The value is the configured type's enum name, the same string each
                        // option writes as its value. A Config whose Type is Kafka therefore
                        // selects the option whose value is Kafka.
                        builder.AddAttribute(322, "value", activePort.Config?.Type.ToString() ?? "");
                        builder.AddAttribute(323, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                        {
                            var value = e.Value?.ToString();
                            // Choosing the empty None option clears the port's config. Values that
                            // do not parse as a ConnectorType are ignored and leave the config as
                            // it was.
                            if (string.IsNullOrEmpty(value))
                            {
                                ClearPortConfig(activePort.Id);
                                return;
                            }
                            // Enum.TryParse also accepts numeric text and values with no named
                            // member. The option values written below are enum names, so a name
                            // such as AzureFunction parses back to that member.
                            if (Enum.TryParse<ConnectorType>(value, out var type))
                            {
                                SetPortConnectorType(activePort.Id, type);
                            }
                        }));
                        builder.OpenElement(324, "option");
                        builder.AddAttribute(325, "value");
                        builder.AddContent(326, "-- ");
                        builder.AddContent(327, L("DataFlow_None", "None"));
                        builder.AddContent(328, " --");
                        builder.CloseElement();
                        // The picker offers a fixed subset of connector types. A type left out of
                        // this array cannot be picked here, even if GetConnectorLabel knows it.
                        foreach (var type in new[]
                        {
                            ConnectorType.Database, ConnectorType.FtpSftp, ConnectorType.File, ConnectorType.Api,
                            ConnectorType.Email, ConnectorType.Webhook, ConnectorType.Kafka, ConnectorType.AzureEventHub, ConnectorType.AzureFunction
                        })
                        {
                            // Each option's value is the enum name and its text is the
                            // GetConnectorLabel result. The select's value matches on the name,
                            // and the user sees the label.
                            builder.OpenElement(329, "option");
                            builder.AddAttribute(330, "value", type.ToString());
                            builder.AddContent(331, GetConnectorLabel(type));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                // Port configuration
                if (_selectedStep.StepType == ConnectorType.Filter && activePort.Direction != PortDirection.Error)
                {
                    // The four configuration branches are exclusive and checked in order: a Filter
                    // step's non-Error port, then a split router's out port, then any port with a
                    // Config, then the hint. A Filter port therefore never shows
                    // RenderConnectorProps, even when it has a Config.
                    builder.AddContent(332, RenderFilterInheritanceLabel(_selectedStep, activePort));
                }
                else if (IsSplitRouterOutPort(_selectedStep, activePort))
                {
                    // IsSplitRouterOutPort is asked only when the Filter branch did not apply. It
                    // takes both the step and the port, so the decision can depend on the step's
                    // router mode as well as on the port itself.
                    builder.AddContent(333, RenderSplitRouterOutPort(_selectedStep, activePort));
                }
                else if (activePort.Config != null)
                {
                    // RenderConnectorProps receives the port's direction along with its config.
                    // The props renderer has both, and this panel does not pick between In and Out
                    // layouts.
                    builder.AddContent(334, RenderConnectorProps(activePort.Config, activePort.Direction));
                }
                else if (activePort.Direction != PortDirection.Error)
                {
                    builder.OpenElement(335, "div");
                    builder.AddAttribute(336, "class", "evnobex-df-port-add-config");
                    builder.OpenElement(337, "span");
                    builder.AddAttribute(338, "class", "evnobex-df-port-add-label");
                    // The parts are joined with single spaces. With the In port active they read
                    // "No configuration for In port", with the enum name placed between the two
                    // labels.
                    builder.AddContent(339, L("DataFlow_NoConfigFor", "No configuration for"));
                    builder.AddContent(340, " ");
                    builder.AddContent(341, activePort.Direction);
                    builder.AddContent(342, " ");
                    builder.AddContent(343, L("DataFlow_Port", "port"));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Port test result
                if (_portTestResults.TryGetValue(activePort.Id, out var testResult))
                {
                    // The result box shows whenever a result is stored for this port. That
                    // includes while a new test is running, and after the connection was removed
                    // and the test button hidden.
                    builder.OpenElement(344, "div");
                    builder.AddAttribute(345, "class", $"evnobex-df-test-result {(testResult.Item1 ? "success" : "fail")}");
                    builder.OpenElement(346, "div");
                    builder.AddAttribute(347, "class", "evnobex-df-test-result-header");
                    builder.AddContent(348, testResult.Item1 ? $"✔ {L("DataFlow_Success", "Success")}" : $"✘ {L("DataFlow_Failed", "Failed")}");
                    builder.CloseElement();
                    // Only a failure shows Item2. For a success, the second item of the stored
                    // tuple is never rendered.
                    if (!testResult.Item1)
                    {
                        builder.OpenElement(349, "div");
                        builder.AddAttribute(350, "class", "evnobex-df-test-error-detail");
                        // Item2 is written as text, so any markup in an error message is shown
                        // literally. The CSS for this box wraps the text and caps it at 80px with
                        // a scrollbar.
                        builder.AddContent(351, testResult.Item2);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                // This close ends the port panel. The Filters section that follows is rendered
                // whether or not any port was active.
                builder.CloseElement();
            }

            // Filters
            builder.OpenElement(352, "div");
            // The section div holds the heading text, the count and the help button together. The
            // border-top rule in CSS separates it from the port area above.
            builder.AddAttribute(353, "class", "evnobex-df-prop-section");
            builder.AddContent(354, L("DataFlow_Filters", "Filters"));
            builder.AddContent(355, " (");
            // The filter count in the heading is the list length, disabled or empty patterns
            // included.
            builder.AddContent(356, _selectedStep.Filters.Count);
            builder.AddMarkupContent(357, ")\n                        ");
            builder.OpenElement(358, "button");
            builder.AddAttribute(359, "class", "evnobex-df-btn-info");
            // ToggleFilterHelp controls the help box through _showFilterHelp. That field is read
            // only here, so the box opens and closes independently of the selected step.
            builder.AddAttribute(360, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFilterHelp));
            builder.AddAttribute(361, "title", L("DataFlow_FilterHelp", "Filter help"));
            builder.AddContent(362, "ℹ");
            builder.CloseElement();
            builder.CloseElement();
            if (_showFilterHelp)
            {
                builder.OpenElement(363, "div");
                builder.AddAttribute(364, "class", "evnobex-df-info-box");
                // The help mixes fixed markup, for the keyword names and code samples, with label
                // text. Only the label parts are escaped.
                builder.AddMarkupContent(365, "<strong>Glob</strong> — ");
                builder.AddContent(366, L("DataFlow_GlobHelp", "Simple wildcard matching."));
                builder.AddContent(367, " ");
                builder.AddMarkupContent(368, "<code>*</code> ");
                builder.AddContent(369, L("DataFlow_GlobStar", "matches any characters,"));
                builder.AddMarkupContent(370, "\n                            ");
                builder.AddMarkupContent(371, "<code>?</code> ");
                builder.AddContent(372, L("DataFlow_GlobQuestion", "matches one character."));
                builder.AddContent(373, " ");
                builder.AddContent(374, L("DataFlow_Example", "Example:"));
                builder.AddContent(375, " ");
                // This markup holds the Glob example inside a code element, followed by a line
                // break. The Regex part below therefore starts on its own line inside the box.
                builder.AddMarkupContent(376, "<code>*.csv</code>\n                            <br>\n                            ");
                builder.AddMarkupContent(377, "<strong>Regex</strong> — ");
                builder.AddContent(378, L("DataFlow_RegexHelp", "Regular expression matching for complex patterns."));
                builder.AddMarkupContent(379, "\n                            ");
                builder.AddContent(380, L("DataFlow_Example", "Example:"));
                builder.AddContent(381, " ");
                // The doubled backslashes are C# string escapes. The browser receives single
                // backslashes, so the sample shows as a regular expression with \d and \. in it.
                builder.AddMarkupContent(382, "<code>^report_\\d{4}\\.csv$</code>");
                builder.CloseElement();
            }
            foreach (var filter in _selectedStep.Filters)
            {
                // Each row's handlers address its filter by filter.Id, not by position. Edits
                // reach the right filter even though the rows have no key and are diffed by
                // position.
                builder.OpenElement(383, "div");
                builder.AddAttribute(384, "class", "evnobex-df-filter-row");
                builder.OpenElement(385, "select");
                // filter.Type is passed as an object, so the attribute value is its ToString name.
                // The two options carry the names Glob and Regex, and a type with another name
                // matches neither.
                builder.AddAttribute(386, "value", filter.Type);
                // An unknown filter type value goes to ParseFilterType instead of being dropped.
                builder.AddAttribute(387, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateFilterType(filter.Id, ParseFilterType(e.Value?.ToString()))));
                builder.OpenElement(388, "option");
                builder.AddAttribute(389, "value", "Glob");
                builder.AddContent(390, "Glob");
                builder.CloseElement();
                builder.AddMarkupContent(391, "\n                                ");
                builder.OpenElement(392, "option");
                builder.AddAttribute(393, "value", "Regex");
                builder.AddContent(394, "Regex");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(395, "\n                            ");
                builder.OpenElement(396, "input");
                builder.AddAttribute(397, "type", "text");
                // The pattern box shows the stored pattern. The placeholder appears only when that
                // pattern is empty, since a null or empty value leaves the box blank.
                builder.AddAttribute(398, "value", filter.Pattern);
                builder.AddAttribute(399, "placeholder", L("DataFlow_Pattern", "Pattern"));
                // A cleared pattern, which arrives as a null value, falls back to "*", matching
                // everything under Glob.
                builder.AddAttribute(400, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateFilterPattern(filter.Id, e.Value?.ToString() ?? "*")));
                builder.CloseElement();
                builder.AddMarkupContent(401, "\n                            ");
                // The checkbox is nested inside the label. A click on the Exclude text toggles the
                // checkbox too, with the same change handler.
                builder.OpenElement(402, "label");
                builder.OpenElement(403, "input");
                builder.AddAttribute(404, "type", "checkbox");
                builder.AddAttribute(405, "checked", filter.IsExclude);
                builder.AddAttribute(406, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateFilterExclude(filter.Id, bool.TryParse(e.Value?.ToString(), out var exclude) && exclude)));
                builder.CloseElement();
                builder.AddContent(407, " ");
                builder.AddContent(408, L("DataFlow_Exclude", "Exclude"));
                builder.CloseElement();
                builder.CloseElement();
            }
            // Add Filter has no ReadOnly check, unlike Delete Step just below.
            builder.OpenElement(409, "button");
            builder.AddAttribute(410, "class", "evnobex-df-btn evnobex-df-btn-sm");
            // AddFilter is called with no step argument. Which step receives the new filter is
            // decided inside that handler, not by this button.
            builder.AddAttribute(411, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddFilter));
            builder.AddContent(412, "+ ");
            builder.AddContent(413, L("DataFlow_AddFilter", "Add Filter"));
            builder.CloseElement();
            if (!ReadOnly)
            {
                builder.OpenElement(414, "div");
                builder.AddAttribute(415, "class", "evnobex-df-prop-actions");
                builder.OpenElement(416, "button");
                builder.AddAttribute(417, "class", "evnobex-df-btn evnobex-df-btn-danger");
                // Delete Step goes through ConfirmDeleteSelectedStep. The confirmation overlay
                // near the end is drawn from _confirmDialog, so a delete that asks first shows up
                // there.
                builder.AddAttribute(418, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteSelectedStep));
                builder.AddContent(419, L("DataFlow_DeleteStep", "Delete Step"));
                builder.CloseElement();
                builder.CloseElement();
            }
            // This close ends prop-body. It belongs to the step branch, so on renders that show
            // the mapping panel or nothing, it is not written at all.
            builder.CloseElement();
        }
        // The first close ends the properties panel and the second the body. The status bar then
        // starts as the root's next child.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(420, "\n\n    \n    ");

        // ── Status bar ──
        builder.OpenElement(421, "div");
        // The status bar is a flex row with flex-shrink: 0. It stays at full height at the bottom
        // of the column-flex root however much the body needs.
        builder.AddAttribute(422, "class", "evnobex-df-statusbar");
        // The status bar shows the most recent execution snapshot when there is one, otherwise
        // Ready.
        if (_latestSnapshot != null)
        {
            builder.OpenElement(423, "span");
            builder.AddAttribute(424, "class", "evnobex-df-status-icon");
            // GetStatusColor maps the snapshot status to a CSS colour value. It is interpolated
            // into the style attribute and tints only the dot.
            builder.AddAttribute(425, "style", $"color: {GetStatusColor(_latestSnapshot.Status)}");
            builder.AddContent(426, "●");
            builder.CloseElement();
            builder.AddMarkupContent(427, "\n            ");
            builder.OpenElement(428, "span");
            // The flow name and status are written as text with a markup dash between them. A
            // status enum shows its member name.
            builder.AddContent(429, _latestSnapshot.FlowName);
            builder.AddMarkupContent(430, " — ");
            builder.AddContent(431, _latestSnapshot.Status);
            builder.CloseElement();
            builder.AddMarkupContent(432, "\n            ");
            builder.OpenElement(433, "span");
            builder.AddAttribute(434, "class", "evnobex-df-status-items");
            // The items span has margin-left: auto in CSS. In the flex row that pushes it, and
            // everything after it, to the right edge.
            builder.AddContent(435, _latestSnapshot.TotalItemsProcessed);
            builder.AddContent(436, " ");
            builder.AddContent(437, L("DataFlow_ItemsProcessed", "items processed"));
            builder.CloseElement();
            builder.AddMarkupContent(438, "\n            ");
            builder.OpenElement(439, "span");
            builder.AddAttribute(440, "class", "evnobex-df-status-time");
            // Duration in seconds to one decimal place: 12.34 s shows as "12.3s".
            builder.AddContent(441, _latestSnapshot.Duration.TotalSeconds.ToString("F1"));
            builder.AddContent(442, "s");
            builder.CloseElement();
        }
        else
        {
            // Ready appears whenever _latestSnapshot is null, whether or not a flow is active. The
            // counts after it are governed separately by _activeFlow.
            builder.OpenElement(443, "span");
            builder.AddAttribute(444, "class", "evnobex-df-status-idle");
            builder.AddContent(445, L("DataFlow_Ready", "Ready"));
            builder.CloseElement();
        }
        if (_activeFlow != null)
        {
            // The step and connection counts come from the active flow, not from the snapshot.
            // They show the designer's current state even when the snapshot belongs to an earlier
            // run or another flow.
            builder.OpenElement(446, "span");
            builder.AddAttribute(447, "class", "evnobex-df-status-meta");
            builder.AddContent(448, L("DataFlow_Steps", "Steps"));
            builder.AddContent(449, ": ");
            builder.AddContent(450, _activeFlow.Steps.Count);
            builder.AddContent(451, " | ");
            builder.AddContent(452, L("DataFlow_Connections", "Connections"));
            builder.AddContent(453, ": ");
            builder.AddContent(454, _activeFlow.Connections.Count);
            builder.CloseElement();
        }
        // The sandbox badge depends only on UseSandboxData. It sits last in the status bar, after
        // the counts when a flow is active.
        if (UseSandboxData)
        {
            builder.AddMarkupContent(455, "<span class=\"evnobex-df-badge\">SANDBOX</span>");
        }
        builder.CloseElement();

        // ── Log panel ──
        if (_showLogPanel)
        {
            // The log overlay is placed absolutely inside the root at z-index 150, below the
            // dialog overlays at 200. It has no backdrop click handler, so only its own × closes
            // it.
            builder.OpenElement(456, "div");
            builder.AddAttribute(457, "class", "evnobex-df-log-overlay");
            builder.OpenElement(458, "div");
            builder.AddAttribute(459, "class", "evnobex-df-log-panel");
            builder.OpenElement(460, "div");
            builder.AddAttribute(461, "class", "evnobex-df-log-header");
            builder.OpenElement(462, "div");
            builder.AddAttribute(463, "class", "evnobex-df-log-tabs");
            // The Setup and Insights buttons both use the active class. When _logTab holds a value
            // other than setup or insights, neither is highlighted, but the insights body is still
            // shown.
            builder.OpenElement(464, "button");
            // Log tabs are told apart by plain strings; any value other than "setup" shows the
            // insights view.
            builder.AddAttribute(465, "class", $"evnobex-df-btn {(_logTab == "setup" ? "evnobex-df-btn-active" : "")}");
            builder.AddAttribute(466, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _logTab = "setup"));
            builder.AddContent(467, L("DataFlow_SetupInstructions", "Setup Instructions"));
            builder.CloseElement();
            builder.AddMarkupContent(468, "\n                        ");
            builder.OpenElement(469, "button");
            builder.AddAttribute(470, "class", $"evnobex-df-btn {(_logTab == "insights" ? "evnobex-df-btn-active" : "")}");
            builder.AddAttribute(471, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _logTab = "insights"));
            builder.AddContent(472, L("DataFlow_LogInsights", "Log Insights"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(473, "\n                    ");
            builder.OpenElement(474, "button");
            builder.AddAttribute(475, "class", "evnobex-df-btn-close");
            // The × sets _showLogPanel to false directly. _logTab and _logFormatTab keep their
            // values, so the panel reopens on the same tab.
            builder.AddAttribute(476, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showLogPanel = false));
            builder.AddContent(477, "×");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(478, "\n                ");
            builder.OpenElement(479, "div");
            builder.AddAttribute(480, "class", "evnobex-df-log-body");
            if (_logTab == "setup")
            {
                builder.OpenElement(481, "div");
                builder.AddAttribute(482, "class", "evnobex-df-log-setup");
                builder.OpenElement(483, "h4");
                builder.AddContent(484, L("DataFlow_DbLogTableSetup", "Database Log Table Setup"));
                builder.CloseElement();
                builder.AddMarkupContent(485, "\n                            ");
                builder.OpenElement(486, "p");
                builder.AddAttribute(487, "class", "evnobex-df-muted-text");
                builder.AddContent(488, L("DataFlow_CreateLogTable", "Create a log table to store flow execution history. Choose your preferred format:"));
                builder.CloseElement();
                builder.AddMarkupContent(489, "\n\n                            ");
                builder.OpenElement(490, "div");
                builder.AddAttribute(491, "class", "evnobex-df-log-format-tabs");
                // The format buttons compare _logFormatTab with the fixed strings sql, csharp, ef,
                // python and js. Only the button whose string matches gets the accent class.
                builder.OpenElement(492, "button");
                builder.AddAttribute(493, "class", $"evnobex-df-btn evnobex-df-btn-sm {(_logFormatTab == "sql" ? "evnobex-df-btn-active" : "")}");
                builder.AddAttribute(494, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _logFormatTab = "sql"));
                builder.AddContent(495, "SQL");
                builder.CloseElement();
                builder.AddMarkupContent(496, "\n                                ");
                builder.OpenElement(497, "button");
                builder.AddAttribute(498, "class", $"evnobex-df-btn evnobex-df-btn-sm {(_logFormatTab == "csharp" ? "evnobex-df-btn-active" : "")}");
                builder.AddAttribute(499, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _logFormatTab = "csharp"));
                builder.AddContent(500, "C#");
                builder.CloseElement();
                builder.AddMarkupContent(501, "\n                                ");
                builder.OpenElement(502, "button");
                builder.AddAttribute(503, "class", $"evnobex-df-btn evnobex-df-btn-sm {(_logFormatTab == "ef" ? "evnobex-df-btn-active" : "")}");
                builder.AddAttribute(504, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _logFormatTab = "ef"));
                builder.AddContent(505, "EF Core");
                builder.CloseElement();
                builder.AddMarkupContent(506, "\n                                ");
                builder.OpenElement(507, "button");
                builder.AddAttribute(508, "class", $"evnobex-df-btn evnobex-df-btn-sm {(_logFormatTab == "python" ? "evnobex-df-btn-active" : "")}");
                builder.AddAttribute(509, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _logFormatTab = "python"));
                builder.AddContent(510, "Python");
                builder.CloseElement();
                builder.AddMarkupContent(511, "\n                                ");
                builder.OpenElement(512, "button");
                builder.AddAttribute(513, "class", $"evnobex-df-btn evnobex-df-btn-sm {(_logFormatTab == "js" ? "evnobex-df-btn-active" : "")}");
                builder.AddAttribute(514, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _logFormatTab = "js"));
                builder.AddContent(515, "JavaScript");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(516, "\n\n                            ");
                // The pre element's CSS keeps the snippet's line breaks and indentation.
                // overflow-x scrolls long lines instead of wrapping them.
                builder.OpenElement(517, "pre");
                builder.AddAttribute(518, "class", "evnobex-df-code-block");
                builder.OpenElement(519, "code");
                // GetLogSetupCode picks the snippet from _logFormatTab, which the five buttons
                // above set.
                builder.AddContent(520, GetLogSetupCode());
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(521, "\n\n                            ");
                builder.OpenElement(522, "h4");
                builder.AddContent(523, L("DataFlow_DbConnection", "Database Connection"));
                builder.CloseElement();
                builder.AddMarkupContent(524, "\n                            ");
                builder.OpenElement(525, "div");
                builder.AddAttribute(526, "class", "evnobex-df-prop-group");
                builder.OpenElement(527, "label");
                builder.AddContent(528, L("DataFlow_Provider", "Provider"));
                builder.CloseElement();
                builder.AddMarkupContent(529, "\n                                ");
                // The log-select class sets width: auto with !important. The select sizes to its
                // longest option instead of filling the group like other prop-group selects.
                builder.OpenElement(530, "select");
                builder.AddAttribute(531, "class", "evnobex-df-log-select");
                builder.AddAttribute(532, "value", BindConverter.FormatValue<DatabaseProvider>(_logDbProvider));
                // The provider select uses the binder, so the change is converted back to
                // DatabaseProvider; enum values are written as option values by name.
                builder.AddAttribute(533, "onchange", EventCallback.Factory.CreateBinder<DatabaseProvider>(this, value => _logDbProvider = value, _logDbProvider));
                // SetUpdatesAttributeName("value") marks the preceding onchange as a writer of the
                // element's value. The renderer then keeps the value attribute frame in step with
                // what the user picked between renders.
                builder.SetUpdatesAttributeName("value");
                foreach (var provider in Enum.GetValues<DatabaseProvider>())
                {
                    builder.OpenElement(534, "option");
                    // The option value is the enum passed as an object, so it is written as the
                    // member name. That is the same text FormatValue produces for the select's
                    // value, so the current provider is selected.
                    builder.AddAttribute(535, "value", provider);
                    builder.AddContent(536, provider);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(537, "\n                            ");
                builder.OpenElement(538, "div");
                builder.AddAttribute(539, "class", "evnobex-df-prop-group");
                builder.OpenElement(540, "label");
                builder.AddContent(541, L("DataFlow_ConnectionString", "Connection String"));
                builder.CloseElement();
                builder.AddMarkupContent(542, "\n                                ");
                // This is the only place the log connection string is entered. It is held in
                // _logConnectionString, and nothing in this render code sends it anywhere.
                builder.OpenElement(543, "input");
                builder.AddAttribute(544, "type", "text");
                builder.AddAttribute(545, "placeholder", "Server=...;Database=...");
                // FormatValue on a string returns it as it is. The input shows
                // _logConnectionString exactly, and the change binder writes the typed text back
                // on change.
                builder.AddAttribute(546, "value", BindConverter.FormatValue(_logConnectionString));
                // The connection string is bound on change only, so it is committed when the field
                // loses focus, not per keystroke.
                builder.AddAttribute(547, "onchange", EventCallback.Factory.CreateBinder(this, value => _logConnectionString = value, _logConnectionString));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(548, "div");
                builder.AddAttribute(549, "class", "evnobex-df-log-insights");
                builder.OpenElement(550, "div");
                builder.AddAttribute(551, "class", "evnobex-df-log-controls");
                builder.OpenElement(552, "label");
                builder.AddContent(553, L("DataFlow_ShowLast", "Show last"));
                builder.CloseElement();
                builder.AddMarkupContent(554, "\n                                ");
                builder.OpenElement(555, "select");
                builder.AddAttribute(556, "class", "evnobex-df-log-select");
                // FormatValue on the int page size gives its digits, for example 400. That matches
                // one of the three option values, so the stored size is selected.
                builder.AddAttribute(557, "value", BindConverter.FormatValue(_logPageSize));
                // The page size select binds to _logPageSize. It offers only 100, 400 and 1000; a
                // changed size takes effect on the next Refresh.
                builder.AddAttribute(558, "onchange", EventCallback.Factory.CreateBinder(this, value => _logPageSize = value, _logPageSize));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(559, "option");
                builder.AddAttribute(560, "value", "100");
                builder.AddContent(561, "100");
                builder.CloseElement();
                builder.AddMarkupContent(562, "\n                                    ");
                builder.OpenElement(563, "option");
                builder.AddAttribute(564, "value", "400");
                builder.AddContent(565, "400");
                builder.CloseElement();
                builder.AddMarkupContent(566, "\n                                    ");
                builder.OpenElement(567, "option");
                builder.AddAttribute(568, "value", "1000");
                builder.AddContent(569, "1000");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(570, "\n                                ");
                builder.OpenElement(571, "span");
                builder.AddAttribute(572, "class", "evnobex-df-muted-text");
                builder.AddContent(573, L("DataFlow_Records", "records"));
                builder.CloseElement();
                builder.AddMarkupContent(574, "\n                                ");
                builder.OpenElement(575, "button");
                builder.AddAttribute(576, "class", "evnobex-df-btn evnobex-df-btn-sm");
                // The table shows _logEntries as they stand. Nothing in this render code fills
                // that list, and the empty message below directs users to Refresh.
                builder.AddAttribute(577, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshLogInsights));
                builder.AddContent(578, L("DataFlow_Refresh", "Refresh"));
                builder.CloseElement();
                // Paging controls appear only with more than one page. _logCurrentPage is
                // zero-based and shown plus one: page index 0 of 3 reads "1 / 3".
                if (_logTotalPages > 1)
                {
                    builder.OpenElement(579, "span");
                    builder.AddAttribute(580, "class", "evnobex-df-log-paging");
                    builder.AddContent(581, L("DataFlow_Page", "Page"));
                    builder.AddContent(582, " ");
                    builder.AddContent(583, _logCurrentPage + 1);
                    builder.AddContent(584, " / ");
                    builder.AddContent(585, _logTotalPages);
                    builder.AddMarkupContent(586, "\n                                        ");
                    builder.OpenElement(587, "button");
                    builder.AddAttribute(588, "class", "evnobex-df-btn evnobex-df-btn-sm");
                    // Prev is disabled at index 0. With Next disabled at the last index, the two
                    // buttons keep _logCurrentPage within 0 to _logTotalPages minus one, as far as
                    // these buttons go.
                    builder.AddAttribute(589, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LogPrevPage));
                    builder.AddAttribute(590, "disabled", _logCurrentPage == 0);
                    builder.AddContent(591, "◀");
                    builder.CloseElement();
                    builder.AddMarkupContent(592, "\n                                        ");
                    builder.OpenElement(593, "button");
                    builder.AddAttribute(594, "class", "evnobex-df-btn evnobex-df-btn-sm");
                    builder.AddAttribute(595, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LogNextPage));
                    // Next is disabled on the last index, total pages minus one, so the index
                    // never runs past the end.
                    builder.AddAttribute(596, "disabled", _logCurrentPage >= _logTotalPages - 1);
                    builder.AddContent(597, "▶");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (_logEntries.Count > 0)
                {
                    builder.OpenElement(598, "div");
                    builder.AddAttribute(599, "class", "evnobex-df-log-table-wrapper");
                    // The six header cells match the six cells each row writes: timestamp, flow,
                    // status, items, duration and error. The CSS colours the third column
                    // according to the row class.
                    builder.OpenElement(600, "table");
                    builder.AddAttribute(601, "class", "evnobex-df-log-table");
                    builder.OpenElement(602, "thead");
                    builder.OpenElement(603, "tr");
                    builder.OpenElement(604, "th");
                    builder.AddContent(605, L("DataFlow_Timestamp", "Timestamp"));
                    builder.CloseElement();
                    builder.AddMarkupContent(606, "\n                                                ");
                    builder.OpenElement(607, "th");
                    builder.AddContent(608, L("DataFlow_Flow", "Flow"));
                    builder.CloseElement();
                    builder.AddMarkupContent(609, "\n                                                ");
                    builder.OpenElement(610, "th");
                    builder.AddContent(611, L("DataFlow_Status", "Status"));
                    builder.CloseElement();
                    builder.AddMarkupContent(612, "\n                                                ");
                    builder.OpenElement(613, "th");
                    builder.AddContent(614, L("DataFlow_Items", "Items"));
                    builder.CloseElement();
                    builder.AddMarkupContent(615, "\n                                                ");
                    builder.OpenElement(616, "th");
                    builder.AddContent(617, L("DataFlow_Duration", "Duration"));
                    builder.CloseElement();
                    builder.AddMarkupContent(618, "\n                                                ");
                    builder.OpenElement(619, "th");
                    builder.AddContent(620, L("DataFlow_Error", "Error"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(621, "\n                                        ");
                    builder.OpenElement(622, "tbody");
                    foreach (var entry in _logEntries)
                    {
                        // Log rows carry no key. When a refresh or page change replaces
                        // _logEntries, the diff reuses row elements by position and updates their
                        // cells.
                        builder.OpenElement(623, "tr");
                        // The row class is built from the lower-cased status name; the CSS colours
                        // the status cell only for the completed and failed names.
                        builder.AddAttribute(624, "class", $"evnobex-df-log-row-{entry.Status.ToString().ToLower()}");
                        builder.OpenElement(625, "td");
                        // Timestamps are shown in 24-hour ISO-like form and are not converted to
                        // another zone here.
                        builder.AddContent(626, entry.Timestamp.ToString("yyyy-MM-dd HH:mm:ss"));
                        builder.CloseElement();
                        builder.AddMarkupContent(627, "\n                                                    ");
                        builder.OpenElement(628, "td");
                        // FlowName is the name stored with the entry. It can differ from the
                        // current name of a flow that has since been renamed.
                        builder.AddContent(629, entry.FlowName);
                        builder.CloseElement();
                        builder.AddMarkupContent(630, "\n                                                    ");
                        builder.OpenElement(631, "td");
                        // The status cell shows the enum member name. That same name, lower-cased,
                        // forms the row class above.
                        builder.AddContent(632, entry.Status);
                        builder.CloseElement();
                        builder.AddMarkupContent(633, "\n                                                    ");
                        builder.OpenElement(634, "td");
                        builder.AddContent(635, entry.ItemsProcessed);
                        builder.CloseElement();
                        builder.AddMarkupContent(636, "\n                                                    ");
                        builder.OpenElement(637, "td");
                        // ToString("F1") uses the current culture. The decimal separator can be a
                        // comma, and 3.26 seconds reads 3.3 where a point is used.
                        builder.AddContent(638, entry.Duration.TotalSeconds.ToString("F1"));
                        builder.AddContent(639, "s");
                        builder.CloseElement();
                        builder.AddMarkupContent(640, "\n                                                    ");
                        builder.OpenElement(641, "td");
                        builder.AddAttribute(642, "class", "evnobex-df-log-error-cell");
                        // A null error message shows a dash. An empty string is written as an
                        // empty cell instead, since only null falls back.
                        builder.AddContent(643, entry.ErrorMessage ?? "—");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    // These three closes end the tbody, the table and the scrolling wrapper. The
                    // empty-message branch below opens none of them.
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    // The empty message appears whenever the entry list has no items. It also
                    // shows after a refresh that returned nothing.
                    builder.OpenElement(644, "div");
                    builder.AddAttribute(645, "class", "evnobex-df-empty");
                    builder.AddContent(646, L("DataFlow_NoLogEntries", "No log entries. Configure a database connection in Setup and click Refresh."));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // These three closes end the log body, the log panel and the log overlay. They sit
            // inside the _showLogPanel check so they pair with its three opens.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // ── Confirmation dialog ──
        if (_confirmDialog != null)
        {
            // The confirmation overlay is placed absolutely inside the root at z-index 200. It
            // covers the log overlay, at 150, when both are shown.
            builder.OpenElement(647, "div");
            builder.AddAttribute(648, "class", "evnobex-df-overlay");
            // Clicking the backdrop cancels the dialog. The dialog box below stops propagation, so
            // clicks inside it do not reach this handler.
            builder.AddAttribute(649, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirmDialog = null));
            builder.OpenElement(650, "div");
            builder.AddAttribute(651, "class", "evnobex-df-dialog");
            // Stopping propagation on the dialog box keeps clicks on its text or buttons from
            // reaching the overlay's cancel handler.
            builder.AddEventStopPropagationAttribute(652, "onclick", true);
            builder.OpenElement(653, "div");
            builder.AddAttribute(654, "class", "evnobex-df-dialog-title");
            builder.AddContent(655, _confirmDialog.Title);
            builder.CloseElement();
            builder.AddMarkupContent(656, "\n                ");
            builder.OpenElement(657, "div");
            builder.AddAttribute(658, "class", "evnobex-df-dialog-message");
            // Title and Message come from the _confirmDialog object and are written as escaped
            // text. Markup in them is shown literally.
            builder.AddContent(659, _confirmDialog.Message);
            builder.CloseElement();
            builder.AddMarkupContent(660, "\n                ");
            builder.OpenElement(661, "div");
            builder.AddAttribute(662, "class", "evnobex-df-dialog-actions");
            builder.OpenElement(663, "button");
            builder.AddAttribute(664, "class", "evnobex-df-btn");
            builder.AddAttribute(665, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirmDialog = null));
            builder.AddContent(666, L("DataFlow_Cancel", "Cancel"));
            builder.CloseElement();
            builder.AddMarkupContent(667, "\n                    ");
            builder.OpenElement(668, "button");
            builder.AddAttribute(669, "class", "evnobex-df-btn evnobex-df-btn-primary");
            // Only the confirm button runs the pending action; Cancel and the backdrop just clear
            // the dialog.
            builder.AddAttribute(670, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDialogYes));
            // The confirm button's text also comes from the dialog object, so each pending action
            // can label it differently.
            builder.AddContent(671, _confirmDialog.ConfirmText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // ── Rename dialog ──
        if (_isRenamingFlowDialog)
        {
            // The rename overlay uses the same class and z-index as the confirmation overlay. When
            // both are shown, this later one is painted on top.
            builder.OpenElement(672, "div");
            builder.AddAttribute(673, "class", "evnobex-df-overlay");
            // A backdrop click goes through the same cancel path as the Cancel button.
            builder.AddAttribute(674, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelFlowRename));
            builder.OpenElement(675, "div");
            builder.AddAttribute(676, "class", "evnobex-df-dialog");
            // As with the confirmation dialog, stopping propagation here keeps clicks inside the
            // box from reaching CancelFlowRename on the overlay.
            builder.AddEventStopPropagationAttribute(677, "onclick", true);
            builder.OpenElement(678, "div");
            builder.AddAttribute(679, "class", "evnobex-df-dialog-title");
            builder.AddContent(680, L("DataFlow_RenameFlow", "Rename Flow"));
            builder.CloseElement();
            builder.AddMarkupContent(681, "\n                ");
            builder.OpenElement(682, "div");
            builder.AddAttribute(683, "class", "evnobex-df-prop-group");
            builder.AddAttribute(684, "style", "margin: 12px 0;");
            // The dialog input has no class of its own. Its look comes from the prop-group
            // text-input rule in the style sheet, because it sits inside a prop-group div.
            builder.OpenElement(685, "input");
            builder.AddAttribute(686, "type", "text");
            builder.AddAttribute(687, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnRenameDialogKeyDown));
            builder.AddAttribute(688, "autofocus");
            // This dialog input is bound on every keystroke, like the inline rename input, so
            // _renameValue is current when OnRenameDialogKeyDown runs.
            builder.AddAttribute(689, "value", BindConverter.FormatValue(_renameValue));
            builder.AddAttribute(690, "oninput", EventCallback.Factory.CreateBinder(this, value => _renameValue = value, _renameValue));
            // SetUpdatesAttributeName follows the oninput binder. The renderer then treats each
            // keystroke as an update of the value attribute frame.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(691, "\n                ");
            builder.OpenElement(692, "div");
            builder.AddAttribute(693, "class", "evnobex-df-dialog-actions");
            builder.OpenElement(694, "button");
            builder.AddAttribute(695, "class", "evnobex-df-btn");
            builder.AddAttribute(696, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelFlowRename));
            builder.AddContent(697, L("DataFlow_Cancel", "Cancel"));
            builder.CloseElement();
            builder.AddMarkupContent(698, "\n                    ");
            builder.OpenElement(699, "button");
            builder.AddAttribute(700, "class", "evnobex-df-btn evnobex-df-btn-primary");
            // The Rename button uses CommitFlowRename, the same handler the inline input runs on
            // blur. Both rename paths commit through one method.
            builder.AddAttribute(701, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CommitFlowRename));
            builder.AddContent(702, L("DataFlow_Rename", "Rename"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        // This close ends the root div. The backdrop and the style block after it are siblings of
        // the root, not children.
        builder.CloseElement();

        // The full-screen transparent backdrop is drawn after the root closes. Its z-index of 99
        // sits just below the dropdown's 100, so a click anywhere outside the menu closes it.
        if (_fileMenuOpen)
        {
            builder.OpenElement(703, "div");
            builder.AddAttribute(704, "class", "evnobex-df-menu-backdrop");
            // The backdrop covers the viewport, so a click outside the menu lands on the backdrop
            // and not on the control beneath it. The first outside click only closes the menu.
            builder.AddAttribute(705, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _fileMenuOpen = false));
            builder.CloseElement();
        }

        // Component styles are sent inline with each render. The theme blocks set the --df-*
        // properties that all other rules read; several rules use --df-sub, which no theme block
        // defines.
        builder.AddMarkupContent(706, """
<style>
    /* ── Root ── */
    .evnobex-df {
        display: flex;
        flex-direction: column;
        font-family: system-ui, -apple-system, sans-serif;
        font-size: 13px;
        border-radius: 8px;
        overflow: hidden;
        position: relative;
    }
    .evnobex-df-fullscreen {
        position: fixed !important;
        top: 0; left: 0; right: 0; bottom: 0;
        width: 100% !important; height: 100vh !important;
        z-index: 9999; border-radius: 0;
    }

    /* ── Themes ── */
    .evnobex-df.evnobex-df-dark { --df-bg: #1e1e2e; --df-surface: #2d2d44; --df-border: #3d3d5c; --df-text: #e0e0e0; --df-muted: #9e9e9e; --df-accent: #5c6bc0; --df-hover: #363650; }
    .evnobex-df.evnobex-df-light { --df-bg: #f8f9fa; --df-surface: #ffffff; --df-border: #dee2e6; --df-text: #212529; --df-muted: #6c757d; --df-accent: #5c6bc0; --df-hover: #e9ecef; }
    .evnobex-df.evnobex-df-blueprint { --df-bg: #0a1929; --df-surface: #0d2137; --df-border: #1a3a5c; --df-text: #b0d4f1; --df-muted: #5a8bb5; --df-accent: #00bcd4; --df-hover: #122d4a; }
    .evnobex-df.evnobex-df-nord { --df-bg: #2e3440; --df-surface: #3b4252; --df-border: #4c566a; --df-text: #eceff4; --df-muted: #d8dee9; --df-accent: #88c0d0; --df-hover: #434c5e; }

    .evnobex-df { background: var(--df-bg); color: var(--df-text); border: 1px solid var(--df-border); }

    /* ── Header (slim top bar) ── */
    .evnobex-df-header {
        display: flex; justify-content: space-between; align-items: center;
        padding: 4px 8px; background: var(--df-surface);
        border-bottom: 1px solid var(--df-border); flex-shrink: 0;
    }
    .evnobex-df-header-left { display: flex; align-items: center; gap: 4px; }

    /* ── File menu ── */
    .evnobex-df-menu-wrapper { position: relative; }
    .evnobex-df-btn-menu { font-size: 12px; }
    .evnobex-df-menu-dropdown {
        position: absolute; top: 100%; left: 0; z-index: 100;
        background: var(--df-surface); border: 1px solid var(--df-border);
        border-radius: 4px; box-shadow: 0 4px 12px rgba(0,0,0,0.3);
        min-width: 160px; padding: 4px 0; margin-top: 2px;
    }
    .evnobex-df-menu-item {
        display: block; width: 100%; text-align: left; background: none;
        border: none; color: var(--df-text); padding: 6px 12px;
        font-size: 12px; cursor: pointer; white-space: nowrap;
    }
    .evnobex-df-menu-item:hover:not(:disabled) { background: var(--df-hover); }
    .evnobex-df-menu-item:disabled { opacity: 0.4; cursor: default; }
    .evnobex-df-menu-sep { height: 1px; background: var(--df-border); margin: 4px 0; }
    .evnobex-df-menu-backdrop { position: fixed; top: 0; left: 0; right: 0; bottom: 0; z-index: 99; }

    /* ── Toolbar buttons ── */
    .evnobex-df-toolbar { display: flex; gap: 4px; flex-wrap: wrap; }
    .evnobex-df-btn {
        background: var(--df-surface); color: var(--df-text);
        border: 1px solid var(--df-border); border-radius: 4px;
        padding: 4px 10px; cursor: pointer; font-size: 12px;
        white-space: nowrap; transition: background 0.15s;
    }
    .evnobex-df-btn:hover:not(:disabled) { background: var(--df-hover); }
    .evnobex-df-btn:disabled { opacity: 0.4; cursor: default; }
    .evnobex-df-btn-active { background: var(--df-accent) !important; color: #fff !important; border-color: var(--df-accent) !important; }
    .evnobex-df-btn-run { color: #66bb6a; border-color: #66bb6a44; }
    .evnobex-df-btn-stop { color: #ef5350; border-color: #ef535044; }
    .evnobex-df-btn-primary { background: var(--df-accent); color: #fff; border-color: var(--df-accent); }
    .evnobex-df-btn-primary:hover:not(:disabled) { opacity: 0.85; }
    .evnobex-df-btn-danger { color: #ef5350; }
    .evnobex-df-btn-sm { font-size: 11px; padding: 2px 8px; }
    .evnobex-df-btn-close { background: none; border: none; color: var(--df-muted); cursor: pointer; font-size: 16px; padding: 0 4px; }

    /* ── Body layout ── */
    .evnobex-df-body { display: flex; flex: 1; overflow: hidden; min-height: 0; }

    /* ── Left Sidebar ── */
    .evnobex-df-sidebar {
        border-right: 1px solid var(--df-border);
        display: flex; flex-direction: column; overflow-y: auto; background: var(--df-surface);
        flex-shrink: 0;
    }
    .evnobex-df-panel { border-bottom: 1px solid var(--df-border); }
    .evnobex-df-panel-header {
        padding: 8px 12px; font-weight: 600; font-size: 11px;
        text-transform: uppercase; letter-spacing: 0.5px; color: var(--df-muted);
        display: flex; justify-content: space-between; align-items: center;
    }

    /* ── Resize handles ── */
    .evnobex-df-resize-handle {
        width: 4px; cursor: col-resize; background: transparent;
        flex-shrink: 0; transition: background 0.15s;
    }
    .evnobex-df-resize-handle:hover, .evnobex-df-resize-handle:active { background: var(--df-accent); }
    .evnobex-df-resize-handle.hidden { display: none; }

    /* ── Minimap ── */
    .evnobex-df-minimap-panel { max-height: 160px; }
    .evnobex-df-minimap-container { padding: 4px; }
    .evnobex-df-minimap-canvas { width: 100%; height: 110px; display: block; border-radius: 4px; cursor: pointer; }

    /* ── Flow list ── */
    .evnobex-df-flow-list { max-height: 200px; overflow-y: auto; }
    .evnobex-df-flow-list-full { max-height: none; }
    .evnobex-df-flow-item {
        display: flex; align-items: center; gap: 8px;
        padding: 6px 12px; cursor: pointer; transition: background 0.15s;
    }
    .evnobex-df-flow-item:hover { background: var(--df-hover); }
    .evnobex-df-flow-item.active { background: var(--df-accent)22; border-left: 3px solid var(--df-accent); }
    .evnobex-df-flow-icon { font-size: 10px; color: #66bb6a; }
    .evnobex-df-flow-label { flex: 1; overflow: hidden; text-overflow: ellipsis; white-space: nowrap; cursor: default; }
    .evnobex-df-flow-steps { font-size: 10px; color: var(--df-muted); }
    .evnobex-df-empty { padding: 12px; color: var(--df-muted); text-align: center; font-size: 12px; }

    /* ── Connector palette ── */
    .evnobex-df-connector-palette { padding: 4px; }
    .evnobex-df-palette-full { max-height: none; }
    .evnobex-df-palette-item {
        display: flex; align-items: center; gap: 8px;
        padding: 6px 12px; cursor: grab; border-radius: 4px; transition: background 0.15s;
        user-select: none;
    }
    .evnobex-df-palette-item:hover { background: var(--df-hover); }
    .evnobex-df-palette-item:active { cursor: grabbing; }
    .evnobex-df-palette-icon { width: 28px; height: 28px; flex-shrink: 0; }

    /* ── Canvas ── */
    .evnobex-df-canvas-container { flex: 1; position: relative; overflow: hidden; min-width: 0; }
    .evnobex-df-canvas { width: 100%; height: 100%; display: block; }
    .evnobex-df-canvas-placeholder {
        position: absolute; top: 50%; left: 50%; transform: translate(-50%, -50%);
        color: var(--df-muted); text-align: center; pointer-events: none;
    }

    /* Canvas overlay toolbar (inside diagram area) */
    .evnobex-df-canvas-overlay-top {
        position: absolute; top: 0; left: 0; right: 0; z-index: 10;
        display: flex; justify-content: space-between; align-items: center;
        padding: 6px 10px; pointer-events: none;
        background: linear-gradient(to bottom, var(--df-bg), transparent);
    }
    .evnobex-df-canvas-overlay-top > * { pointer-events: auto; }
    .evnobex-df-canvas-title { display: flex; align-items: center; gap: 6px; }
    .evnobex-df-logo { font-size: 16px; }
    .evnobex-df-title-text { font-weight: 600; font-size: 13px; }
    .evnobex-df-flow-name { color: var(--df-muted); font-size: 13px; cursor: default; }
    .evnobex-df-canvas-toolbar { display: flex; gap: 4px; }
    .evnobex-df-rename-input {
        background: var(--df-bg); color: var(--df-text); border: 1px solid var(--df-accent);
        border-radius: 4px; padding: 2px 6px; font-size: 13px; width: 180px;
    }

    /* ── Properties panel ── */
    .evnobex-df-properties {
        width: 0; overflow: hidden; transition: width 0.2s ease;
        background: var(--df-surface); border-left: 1px solid var(--df-border);
    }
    .evnobex-df-properties.open {
        display: flex; flex-direction: column; overflow: visible;
        flex-shrink: 0;
    }
    .evnobex-df-prop-body { padding: 8px 12px; flex: 1; min-height: 0; overflow-y: auto; }
    .evnobex-df-prop-body::-webkit-scrollbar { width: 6px; }
    .evnobex-df-prop-body::-webkit-scrollbar-track { background: transparent; }
    .evnobex-df-prop-body::-webkit-scrollbar-thumb { background: var(--df-border); border-radius: 3px; }
    .evnobex-df-prop-group { margin-bottom: 8px; }
    .evnobex-df-prop-group label {
        display: block; font-size: 11px; font-weight: 600; color: var(--df-muted); margin-bottom: 2px;
    }
    .evnobex-df-prop-group input[type="text"],
    .evnobex-df-prop-group input[type="password"],
    .evnobex-df-prop-group textarea,
    .evnobex-df-prop-group select,
    .evnobex-df-log-select,
    .evnobex-df-filter-row input[type="text"],
    .evnobex-df-filter-row select {
        width: 100%; padding: 4px 8px; background: var(--df-bg); color: var(--df-text);
        border: 1px solid var(--df-border); border-radius: 4px; font-size: 12px; box-sizing: border-box;
    }
    .evnobex-df-prop-group textarea {
        min-height: 60px; resize: vertical; font-family: 'Consolas', 'Monaco', monospace;
    }
    .evnobex-df-prop-value { font-size: 12px; color: var(--df-text); }
    .evnobex-df-prop-section {
        font-weight: 600; font-size: 12px; margin: 12px 0 6px;
        padding-top: 8px; border-top: 1px solid var(--df-border);
    }

    /* ── Enabled badge ── */
    .evnobex-df-enabled-row { display: flex; align-items: center; gap: 8px; }
    .evnobex-df-enabled-badge {
        font-size: 10px; font-weight: 600; padding: 1px 6px; border-radius: 3px;
    }
    .evnobex-df-enabled-badge.on { background: #66bb6a22; color: #66bb6a; }
    .evnobex-df-enabled-badge.off { background: #ef535022; color: #ef5350; }

    /* ── Filter info ── */
    .evnobex-df-btn-info {
        background: none; border: 1px solid var(--df-border); color: var(--df-accent);
        border-radius: 50%; width: 18px; height: 18px; font-size: 11px;
        cursor: pointer; display: inline-flex; align-items: center; justify-content: center;
        padding: 0; line-height: 1;
    }
    .evnobex-df-btn-info:hover { background: var(--df-hover); }
    .evnobex-df-info-box {
        background: var(--df-bg); border: 1px solid var(--df-border); border-radius: 4px;
        padding: 8px; margin-bottom: 8px; font-size: 11px; line-height: 1.5;
    }
    .evnobex-df-info-box code {
        background: var(--df-surface); padding: 1px 4px; border-radius: 2px; font-size: 11px;
    }

    .evnobex-df-filter-row { display: flex; gap: 4px; margin-bottom: 4px; align-items: center; }
    .evnobex-df-filter-row select { width: 80px; flex-shrink: 0; }
    .evnobex-df-filter-row label { font-size: 11px; white-space: nowrap; display: flex; align-items: center; gap: 2px; }
    .evnobex-df-prop-actions { margin-top: 16px; padding-top: 8px; border-top: 1px solid var(--df-border); }

    /* ── Test Connection ── */
    .evnobex-df-test-conn { margin: 10px 0 4px; padding-top: 8px; border-top: 1px solid var(--df-border); }
    .evnobex-df-btn-test { width: 100%; display: flex; align-items: center; justify-content: center; gap: 4px; }
    .evnobex-df-test-result { font-size: 11px; margin-top: 4px; padding: 6px 8px; border-radius: 4px; }
    .evnobex-df-test-result.success { color: #66bb6a; background: #66bb6a18; }
    .evnobex-df-test-result.fail { color: #ef5350; background: #ef535018; border: 1px solid #ef535033; }
    .evnobex-df-test-result-header { font-weight: 600; margin-bottom: 2px; }
    .evnobex-df-test-error-detail {
        font-size: 11px; margin-top: 4px; padding: 4px 6px; border-radius: 3px;
        background: rgba(0,0,0,0.15); word-break: break-word; white-space: pre-wrap;
        max-height: 80px; overflow-y: auto;
    }
    .evnobex-df-spinner {
        display: inline-block; width: 12px; height: 12px;
        border: 2px solid var(--df-border); border-top-color: var(--df-accent);
        border-radius: 50%; animation: evnobex-df-spin 0.6s linear infinite;
    }
    @keyframes evnobex-df-spin { to { transform: rotate(360deg); } }

    /* ── Filter inheritance labels ── */
    .evnobex-df-inherit-label { color: var(--df-accent); font-style: italic; }

    /* ── Validation messages in mapping panel ── */
    .evnobex-df-validation-msg { font-size: 11px; padding: 6px 8px; border-radius: 4px; margin-bottom: 6px; line-height: 1.4; }
    .evnobex-df-validation-error { color: #ef5350; background: #ef535018; border: 1px solid #ef535033; }
    .evnobex-df-validation-warning { color: #ffb74d; background: #ffb74d18; border: 1px solid #ffb74d33; }
    .evnobex-df-validation-info { color: #64b5f6; background: #64b5f618; border: 1px solid #64b5f633; }

    /* ── Port rows in property panel — colors match diagram ── */
    .evnobex-df-port-row {
        display: flex; gap: 6px; align-items: center;
        padding: 2px 0; font-size: 11px;
    }
    .evnobex-df-port-disabled { opacity: 0.4; }
    .evnobex-df-port-dir-in { color: #66bb6a; font-weight: 600; width: 36px; font-size: 10px; text-transform: uppercase; }
    .evnobex-df-port-dir-out { color: #42a5f5; font-weight: 600; width: 36px; font-size: 10px; text-transform: uppercase; }
    .evnobex-df-port-dir-error { color: #ef5350; font-weight: 600; width: 36px; font-size: 10px; text-transform: uppercase; }
    .evnobex-df-port-connected { flex: 1; color: var(--df-text); font-size: 10px; white-space: nowrap; overflow: hidden; text-overflow: ellipsis; }
    .evnobex-df-port-unconnected { flex: 1; color: var(--df-sub); font-size: 10px; font-style: italic; }
    .evnobex-df-port-dot-empty { width: 14px; color: var(--df-sub); font-size: 10px; text-align: center; }
    .evnobex-df-btn-port-test {
        background: var(--df-bg); border: 1px solid var(--df-border); border-radius: 3px;
        color: var(--df-text); font-size: 10px; padding: 1px 6px; cursor: pointer;
        min-width: 32px; display: inline-flex; align-items: center; justify-content: center;
    }
    .evnobex-df-btn-port-test:hover:not(:disabled) { background: var(--df-hover); }
    .evnobex-df-btn-port-test:disabled { opacity: 0.5; cursor: default; }

    /* ── Port tabs ── */
    .evnobex-df-port-tabs {
        display: flex; gap: 0; border-bottom: 1px solid var(--df-border); margin: 4px -8px 0;
    }
    .evnobex-df-port-tab {
        flex: 1; display: flex; align-items: center; justify-content: center; gap: 4px;
        padding: 6px 4px; background: none; border: none; border-bottom: 2px solid transparent;
        color: var(--df-muted); font-size: 11px; cursor: pointer; transition: all 0.15s;
    }
    .evnobex-df-port-tab:hover { background: var(--df-hover); }
    .evnobex-df-port-tab.active { border-bottom-color: var(--df-accent); color: var(--df-text); }
    .evnobex-df-port-tab.configured::after {
        content: ''; display: inline-block; width: 5px; height: 5px;
        border-radius: 50%; background: var(--df-accent); margin-left: 2px;
    }
    .evnobex-df-port-tab-conn { font-size: 9px; color: var(--df-sub); max-width: 60px; overflow: hidden; text-overflow: ellipsis; white-space: nowrap; }
    .evnobex-df-port-panel { padding: 4px 0; }
    .evnobex-df-port-status-row {
        display: flex; gap: 6px; align-items: center; padding: 4px 0; font-size: 11px;
    }
    .evnobex-df-port-add-config { padding: 8px 0; text-align: center; }
    .evnobex-df-port-add-label { display: block; color: var(--df-muted); font-size: 11px; margin-bottom: 6px; }
    .evnobex-df-port-add-btns { display: flex; flex-wrap: wrap; gap: 4px; justify-content: center; }
    .evnobex-df-btn-sm {
        background: var(--df-surface); border: 1px solid var(--df-border); border-radius: 3px;
        color: var(--df-text); font-size: 10px; padding: 2px 8px; cursor: pointer;
    }
    .evnobex-df-btn-sm:hover { background: var(--df-hover); }

    /* ── Status bar ── */
    .evnobex-df-statusbar {
        display: flex; align-items: center; gap: 8px;
        padding: 4px 12px; background: var(--df-surface);
        border-top: 1px solid var(--df-border);
        font-size: 11px; color: var(--df-muted); flex-shrink: 0;
    }
    .evnobex-df-status-icon { font-size: 10px; }
    .evnobex-df-status-items { margin-left: auto; }
    .evnobex-df-status-time { font-variant-numeric: tabular-nums; }
    .evnobex-df-status-idle { color: var(--df-muted); }
    .evnobex-df-status-meta { font-variant-numeric: tabular-nums; }
    .evnobex-df-badge {
        background: var(--df-accent)33; color: var(--df-accent);
        padding: 1px 6px; border-radius: 3px; font-size: 10px; font-weight: 600;
    }
    .evnobex-df-muted-text { color: var(--df-muted); font-size: 12px; }

    /* ── Confirmation dialog ── */
    .evnobex-df-overlay {
        position: absolute; top: 0; left: 0; right: 0; bottom: 0;
        background: rgba(0,0,0,0.5); z-index: 200;
        display: flex; align-items: center; justify-content: center;
    }
    .evnobex-df-dialog {
        background: var(--df-surface); border: 1px solid var(--df-border);
        border-radius: 8px; padding: 20px; min-width: 300px; max-width: 400px;
        box-shadow: 0 8px 24px rgba(0,0,0,0.4);
    }
    .evnobex-df-dialog-title { font-weight: 600; font-size: 14px; margin-bottom: 8px; }
    .evnobex-df-dialog-message { font-size: 13px; color: var(--df-muted); margin-bottom: 16px; line-height: 1.4; }
    .evnobex-df-dialog-actions { display: flex; justify-content: flex-end; gap: 8px; }

    /* ── Log panel ── */
    .evnobex-df-log-overlay {
        position: absolute; top: 0; left: 0; right: 0; bottom: 0;
        background: rgba(0,0,0,0.5); z-index: 150;
        display: flex; align-items: center; justify-content: center;
    }
    .evnobex-df-log-panel {
        background: var(--df-surface); border: 1px solid var(--df-border);
        border-radius: 8px; width: 90%; max-width: 900px; max-height: 80%;
        display: flex; flex-direction: column; box-shadow: 0 8px 24px rgba(0,0,0,0.4);
    }
    .evnobex-df-log-header {
        display: flex; justify-content: space-between; align-items: center;
        padding: 8px 12px; border-bottom: 1px solid var(--df-border);
    }
    .evnobex-df-log-tabs { display: flex; gap: 4px; }
    .evnobex-df-log-body { flex: 1; overflow-y: auto; padding: 12px; }
    .evnobex-df-log-setup h4 { font-size: 14px; margin: 0 0 8px; }
    .evnobex-df-log-format-tabs { display: flex; gap: 4px; margin: 8px 0; flex-wrap: wrap; }
    .evnobex-df-code-block {
        background: var(--df-bg); border: 1px solid var(--df-border); border-radius: 4px;
        padding: 10px; font-size: 11px; overflow-x: auto; white-space: pre;
        font-family: 'Consolas', 'Monaco', monospace;
    }
    .evnobex-df-log-controls { display: flex; gap: 8px; align-items: center; margin-bottom: 8px; font-size: 12px; }
    .evnobex-df-log-select { width: auto !important; display: inline-block; }
    .evnobex-df-log-paging { display: flex; align-items: center; gap: 4px; margin-left: auto; }
    .evnobex-df-log-table-wrapper { overflow-x: auto; }
    .evnobex-df-log-table {
        width: 100%; border-collapse: collapse; font-size: 11px;
    }
    .evnobex-df-log-table th {
        text-align: left; padding: 4px 8px; border-bottom: 2px solid var(--df-border);
        font-weight: 600; color: var(--df-muted); font-size: 10px; text-transform: uppercase;
    }
    .evnobex-df-log-table td { padding: 3px 8px; border-bottom: 1px solid var(--df-border); }
    .evnobex-df-log-row-completed td:nth-child(3) { color: #66bb6a; }
    .evnobex-df-log-row-failed td:nth-child(3) { color: #ef5350; }
    .evnobex-df-log-error-cell { max-width: 200px; overflow: hidden; text-overflow: ellipsis; white-space: nowrap; color: #ef5350; }
</style>
""");
    }
}
