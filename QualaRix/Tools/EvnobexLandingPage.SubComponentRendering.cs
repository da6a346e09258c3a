/*
 * Builds a render fragment that turns a section's sub-components of type Text, Grid, Image and
 * Button into elements through a RenderTreeBuilder. Entries are filtered and sorted by Order, then
 * walked with the index c. Each branch consumes one entry, except Button, which takes the whole
 * run of consecutive buttons into one row. A grid calls the same method again for each cell,
 * finding that cell's children in the section's full sub-component list by parent id and cell
 * index. Edit mode adds drag handles, drop targets, cell hints and column resize handles, and
 * stops links from navigating; View mode wires popup open and close clicks.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;

namespace Evnobex.Components.Tools;

public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Field values arrive as strings from GetSubFieldValue, and a missing value takes the default
    /// written at each call. A flag is on only when its value is exactly "True", except
    /// show_borders, which is on unless it is exactly "False".
    /// </summary>
    private RenderFragment RenderSubComponentsList(LandingPageSection s, List<LandingPageSubComponent> source) => builder =>
    {
        // Nulls and unknown types are dropped, and editor-hidden entries never render. Entries
        // marked not visible still render in Edit mode so that they can be edited.
        var items = source
            .Where(x => x != null)
            .Where(x => x.SubComponentType is "Text" or "Grid" or "Image" or "Button")
            .Where(x => !x.IsEditorHidden && (x.IsVisible || Mode == LandingPageMode.Edit))
            .OrderBy(x => x.Order)
            .ToList();
        // An empty list renders nothing, not even a wrapper element.
        if (items.Count == 0)
        {
            return;
        }

        // b is the builder sequence number and grows with each frame, so its values depend on
        // which branches and optional attributes ran. c indexes items, and each branch advances it
        // itself.
        var b = 0;
        var c = 0;
        while (c < items.Count)
        {
            var sc = items[c];

            if (sc.SubComponentType == "Text")
            {
                var content = GetSubFieldValue(sc, "content") ?? "";
                // Alignment is lowercased, so "Center" and "center" both match; any other value,
                // or none, acts as left.
                var alignment = GetSubFieldValue(sc, "alignment")?.ToLower() ?? "left";
                var cssClass = GetSubFieldValue(sc, "css_class") ?? "";
                var bold = GetSubFieldValue(sc, "text_bold") == "True";
                var italic = GetSubFieldValue(sc, "text_italic") == "True";
                var underline = GetSubFieldValue(sc, "text_underline") == "True";
                var shadow = GetSubFieldValue(sc, "shadow_enabled") == "True";

                // The block needs auto margins as well as text-align, so that the block itself
                // sits left, centered or right and not only its text.
                var margin = alignment switch
                {
                    "center" => "margin-left:auto;margin-right:auto",
                    "right" => "margin-left:auto;margin-right:0",
                    _ => "margin-left:0;margin-right:auto"
                };
                var textAlign = alignment switch
                {
                    "center" => "text-align:center",
                    "right" => "text-align:right",
                    _ => "text-align:left"
                };
                var style = textAlign + ";" + margin + BuildSpacingStyle(sc);
                if (shadow)
                {
                    // Missing shadow values give 0px 2px 4px #000000. For example, shadow_x 3 with
                    // shadow_color red gives text-shadow:3px 2px 4px red.
                    var shadowX = GetSubFieldValue(sc, "shadow_x") ?? "0";
                    var shadowY = GetSubFieldValue(sc, "shadow_y") ?? "2";
                    var shadowBlur = GetSubFieldValue(sc, "shadow_blur") ?? "4";
                    var shadowColor = GetSubFieldValue(sc, "shadow_color") ?? "#000000";
                    style += $";text-shadow:{shadowX}px {shadowY}px {shadowBlur}px {shadowColor}";
                }
                var cls = "evnobex-lp-text-block"
                          + (bold ? " evnobex-lp-text-bold" : "")
                          + (italic ? " evnobex-lp-text-italic" : "")
                          + (underline ? " evnobex-lp-text-underline" : "")
                          + (string.IsNullOrWhiteSpace(cssClass) ? "" : " " + cssClass);

                builder.OpenElement(b++, "div");
                builder.AddAttribute(b++, "class", cls);
                builder.AddAttribute(b++, "style", style);
                builder.AddAttribute(b++, "data-subcomponent-id", sc.Id);
                builder.AddAttribute(b++, "data-tracking-id", sc.TrackingId);
                // Besides the ids, the div names "content" as the field its text comes from.
                builder.AddAttribute(b++, "data-field-key", "content");
                if (Mode == LandingPageMode.Edit)
                {
                    builder.AddMarkupContent(b++, DragHandleMarkup);
                }
                // Content is added as markup, so any HTML in it renders as elements and is not
                // shown as text.
                builder.AddMarkupContent(b++, content);
                builder.CloseElement();
                c++;
            }
            else if (sc.SubComponentType == "Grid")
            {
                var columnsText = GetSubFieldValue(sc, "columns") ?? "2";
                var rowsText = GetSubFieldValue(sc, "rows") ?? "1";
                var columnWidths = GetSubFieldValue(sc, "column_widths") ?? "";
                var gapText = GetSubFieldValue(sc, "gap") ?? "1";
                var width = GetSubFieldValue(sc, "width") ?? "100";
                // Grids default to center alignment, while text and buttons default to left.
                var alignment = (GetSubFieldValue(sc, "alignment") ?? "Center").ToLower();
                var showBorders = GetSubFieldValue(sc, "show_borders") != "False";
                var cssClass = GetSubFieldValue(sc, "css_class") ?? "";

                // Columns and rows are clamped to 1..12, so "15" becomes 12 and "0" becomes 1.
                // Text that is not an integer falls back to 2 columns and 1 row.
                var columns = int.TryParse(columnsText, out var parsedColumns) ? Math.Max(1, Math.Min(12, parsedColumns)) : 2;
                var rows = int.TryParse(rowsText, out var parsedRows) ? Math.Max(1, Math.Min(12, parsedRows)) : 1;

                // Widths are parsed with the invariant culture, so "33.3" reads the same under any
                // locale. Blank, non-numeric, zero and negative entries are dropped.
                var parsedWidths = columnWidths
                    .Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(w => double.TryParse(w.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0d)
                    .Where(v => v > 0d)
                    .ToList();

                List<double> widths;
                // Stored widths are used only when their count equals the column count. If their
                // sum is more than 0.5 away from 100, each width is scaled so the sum is 100; for
                // example, "30,30" for two columns becomes 50 and 50. A count mismatch gives equal
                // shares instead, such as 33.33 each for 3 columns.
                if (parsedWidths.Count == columns)
                {
                    widths = parsedWidths;
                    var totalPct = widths.Sum();
                    if (totalPct > 0d && Math.Abs(totalPct - 100d) > 0.5)
                    {
                        widths = widths.Select(p => p * 100d / totalPct).ToList();
                    }
                }
                else
                {
                    widths = Enumerable.Repeat(100d / columns, columns).ToList();
                }

                // Percentages become fr units, such as "50fr 50fr". Because fr divides space by
                // ratio, only the proportions between the values matter.
                var template = string.Join(" ", widths.Select(p => p.ToString(CultureInfo.InvariantCulture) + "fr"));
                var margin = alignment switch
                {
                    "center" => "margin-left:auto;margin-right:auto",
                    "right" => "margin-left:auto;margin-right:0",
                    _ => "margin-left:0;margin-right:auto"
                };
                // A gap that is not an integer falls back to 1rem. The width value is used as
                // given, followed by %.
                var gap = int.TryParse(gapText, out var gapValue) ? $"{gapValue}rem" : "1rem";
                // position:relative is set under the same condition that adds data-grid-resize and
                // the resize handles: Edit mode with more than one column.
                var position = Mode == LandingPageMode.Edit && columns > 1 ? "position:relative;" : "";
                var style = $"{position}display:grid;grid-template-columns:{template};gap:{gap};width:{width}%;{margin}";
                var cls = "evnobex-lp-grid-block"
                          + (showBorders ? " evnobex-lp-grid-borders" : "")
                          + (string.IsNullOrWhiteSpace(cssClass) ? "" : " " + cssClass);

                builder.OpenElement(b++, "div");
                builder.AddAttribute(b++, "class", cls);
                builder.AddAttribute(b++, "style", style);
                builder.AddAttribute(b++, "data-subcomponent-id", sc.Id);
                builder.AddAttribute(b++, "data-tracking-id", sc.TrackingId);
                if (Mode == LandingPageMode.Edit && columns > 1)
                {
                    builder.AddAttribute(b++, "data-grid-resize", "true");
                }
                if (Mode == LandingPageMode.Edit)
                {
                    builder.AddMarkupContent(b++, DragHandleMarkup);
                }

                // Cells are numbered 0 to cellCount-1, for example 0..5 for 3 columns by 2 rows,
                // and laid out in CSS grid order.
                var cellCount = columns * rows;
                // Cells and handles each stand in a region of their own with fixed sequence numbers,
                // so that a column or row change never turns a handle, with the inline position the
                // script gave it, into a cell.
                builder.OpenRegion(b++);
                for (var ci = 0; ci < cellCount; ci++)
                {
                    // Children come from s.SubComponents, not from source, so a cell finds its
                    // items by parent id and cell index wherever they sit in the section.
                    var cellChildren = s.SubComponents
                        .Where(x => x.ParentSubComponentId == sc.Id && x.CellIndex == ci)
                        .OrderBy(x => x.Order)
                        .ToList();
                    // ci is a single variable shared by every pass of the for loop, so the drop
                    // handler uses the copy capturedCellIdx. Without the copy, every cell would
                    // report the last value of ci.
                    var capturedSec = s;
                    var capturedGridId = sc.Id;
                    var capturedCellIdx = ci;

                    // A cell is a drop target only in Edit mode while an element is being dragged
                    // from the palette.
                    var isDropTarget = Mode == LandingPageMode.Edit && _paletteDragType == "element";
                    var cellClass = cellChildren.Count > 0 ? "evnobex-lp-grid-cell evnobex-lp-grid-cell-filled" : "evnobex-lp-grid-cell";
                    if (isDropTarget)
                    {
                        cellClass += " evnobex-lp-grid-cell-droptarget";
                    }

                    // Inside the region, every cell uses the same fixed sequence numbers 0 to 8,
                    // whatever b is.
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", cellClass);
                    builder.AddAttribute(2, "data-grid-id", sc.Id);
                    builder.AddAttribute(3, "data-cell-index", ci.ToString(CultureInfo.InvariantCulture));

                    var cellSettings = PeekCellSettings(sc, ci);
                    if (cellSettings != null)
                    {
                        // The cell style holds only the settings that are not blank, and the style
                        // attribute is added only when at least one is set.
                        var cellStyle = (!string.IsNullOrWhiteSpace(cellSettings.Display) ? "display:" + cellSettings.Display + ";" : "")
                                        + (!string.IsNullOrWhiteSpace(cellSettings.JustifyContent) ? "justify-content:" + cellSettings.JustifyContent + ";" : "")
                                        + (!string.IsNullOrWhiteSpace(cellSettings.BackgroundColor) ? "background-color:" + cellSettings.BackgroundColor + ";" : "");
                        if (cellStyle.Length > 0)
                        {
                            builder.AddAttribute(4, "style", cellStyle);
                        }
                    }

                    if (Mode == LandingPageMode.Edit)
                    {
                        // The browser fires drop only on an element whose dragover default was
                        // prevented, so cells accept palette drops only while isDropTarget is
                        // true.
                        builder.AddEventPreventDefaultAttribute(5, "ondragover", isDropTarget);
                        builder.AddAttribute(6, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this,
                            () => OnPaletteDropOnGridCell(capturedSec, capturedGridId, capturedCellIdx)));
                    }

                    if (Mode == LandingPageMode.Edit && cellChildren.Count == 0)
                    {
                        // The hint counts from 1, so cell index 0 shows "Cell 1".
                        builder.AddMarkupContent(7, $"<span class=\"evnobex-lp-grid-cell-hint\">Cell {ci + 1}</span>");
                    }
                    if (cellChildren.Count > 0)
                    {
                        // A filled cell renders its children through this same method, which
                        // filters and orders them again.
                        builder.AddContent(8, RenderSubComponentsList(s, cellChildren));
                    }
                    builder.CloseElement();
                }
                builder.CloseRegion();

                if (Mode == LandingPageMode.Edit && columns > 1)
                {
                    builder.OpenRegion(b++);
                    // One handle sits between each pair of adjacent columns, so 3 columns get
                    // handles 0 and 1.
                    for (var handle = 0; handle < columns - 1; handle++)
                    {
                        builder.OpenElement(0, "div");
                        builder.AddAttribute(1, "class", "evnobex-lp-grid-resize-handle");
                        builder.AddAttribute(2, "data-handle-index", handle.ToString(CultureInfo.InvariantCulture));
                        builder.CloseElement();
                    }
                    builder.CloseRegion();
                }

                builder.CloseElement();
                // The grid consumes a single entry; its cell children were already drawn inside
                // it.
                c++;
            }
            else if (sc.SubComponentType == "Image")
            {
                var src = GetSubFieldValue(sc, "src") ?? "";
                var alt = GetSubFieldValue(sc, "alt") ?? "";
                var cssClass = GetSubFieldValue(sc, "css_class") ?? "";
                var cls = "evnobex-lp-image-block" + (string.IsNullOrWhiteSpace(cssClass) ? "" : " " + cssClass);
                var spacing = BuildSpacingStyle(sc);

                builder.OpenElement(b++, "div");
                builder.AddAttribute(b++, "class", cls);
                if (spacing.Length > 0)
                {
                    builder.AddAttribute(b++, "style", spacing);
                }
                builder.AddAttribute(b++, "data-subcomponent-id", sc.Id);
                builder.AddAttribute(b++, "data-tracking-id", sc.TrackingId);
                if (Mode == LandingPageMode.Edit)
                {
                    builder.AddMarkupContent(b++, DragHandleMarkup);
                }

                // The img is written as a markup string, with src and alt attribute-encoded. Width
                // and height are added only when they are positive.
                if (!string.IsNullOrWhiteSpace(src))
                {
                    var objectFit = GetSubFieldValue(sc, "object_fit");
                    var imgStyle = new StringBuilder();
                    if (sc.ImageWidthPx > 0)
                    {
                        imgStyle.Append($"width:{sc.ImageWidthPx}px;");
                    }
                    if (sc.ImageHeightPx > 0)
                    {
                        imgStyle.Append($"height:{sc.ImageHeightPx}px;");
                    }
                    if (!string.IsNullOrWhiteSpace(objectFit))
                    {
                        imgStyle.Append($"object-fit:{objectFit};");
                    }
                    var styleAttr = imgStyle.Length > 0 ? $" style=\"{imgStyle}\"" : "";
                    builder.AddMarkupContent(b++,
                        $"<img src=\"{HttpUtility.HtmlAttributeEncode(src)}\" alt=\"{HttpUtility.HtmlAttributeEncode(alt)}\" data-image-field-key=\"src\"{styleAttr} />");
                }
                else if (Mode == LandingPageMode.Edit)
                {
                    builder.AddMarkupContent(b++, "<div class=\"evnobex-lp-image-placeholder\">Click to set image</div>");
                }

                builder.CloseElement();
                c++;
            }
            else
            {
                // The row's alignment comes from the first button in the run.
                var alignment = GetSubFieldValue(sc, "alignment")?.ToLower() ?? "left";
                var justify = alignment switch
                {
                    "center" => "center",
                    "right" => "flex-end",
                    _ => "flex-start"
                };

                builder.OpenElement(b++, "div");
                builder.AddAttribute(b++, "class", "evnobex-lp-button-row");
                builder.AddAttribute(b++, "style", "justify-content:" + justify);

                // This loop advances the shared index c through every consecutive Button, which is
                // why the branch has no c++ of its own. For example, Text, Button, Button, Image
                // renders the text, one row holding two buttons, then the image.
                for (; c < items.Count && items[c].SubComponentType == "Button"; c++)
                {
                    var button = items[c];
                    var linkType = GetSubFieldValue(button, "link_type");
                    var pageSlug = GetSubFieldValue(button, "link_page_slug");
                    var url = GetSubFieldValue(button, "link_url");
                    var openInNewTab = GetSubFieldValue(button, "open_in_new_tab") == "True";
                    var animatedBorder = GetSubFieldValue(button, "animated_border") == "True";
                    var baseColor = GetSubFieldValue(button, "base_color");
                    var fontColor = GetSubFieldValue(button, "font_color");
                    var cssClass = GetSubFieldValue(button, "css_class");
                    var icon = GetSubFieldValue(button, "icon");
                    var variant = ParseEnum(GetSubFieldValue(button, "variant"), EvnobexButtonVariant.Filled);
                    var size = ParseEnum(GetSubFieldValue(button, "size"), EvnobexComponentSize.Medium);
                    var textStyle = ParseEnum(GetSubFieldValue(button, "text_style"), EvnobexButtonTextStyle.Normal);
                    var iconPosition = ParseEnum(GetSubFieldValue(button, "icon_position"), EvnobexButtonIconPosition.Left);
                    var animationMode = ParseEnum(GetSubFieldValue(button, "animation_mode"), EvnobexButtonAnimationMode.Circle);
                    // A popup target is looked up only for Page links.
                    var popupTarget = linkType == "Page" ? FindPopupTargetDoc(pageSlug) : null;

                    // Examples: an Anchor "about" becomes "#about" and an empty anchor becomes
                    // "#". A JavaScript link with no code becomes "javascript:void(0)". A Page
                    // link that opens a popup gets a void href, because a click handler opens it
                    // instead. Unknown link types use link_url as it is.
                    var href = linkType switch
                    {
                        "Page" => popupTarget == null ? ResolvePageLink(pageSlug) : "javascript:void(0)",
                        "Anchor" => string.IsNullOrWhiteSpace(url) ? "#" : url.StartsWith("#") ? url : "#" + url,
                        "JavaScript" => "javascript:" + (string.IsNullOrWhiteSpace(url) ? "void(0)" : url),
                        "ClosePopup" => "javascript:void(0)",
                        _ => url
                    };
                    // In Edit mode, links never navigate and never open a new tab, so clicking a
                    // button in the editor does not leave the page.
                    var effectiveHref = Mode == LandingPageMode.Edit ? "javascript:void(0)" : href;

                    builder.OpenElement(b++, "div");
                    builder.AddAttribute(b++, "data-subcomponent-id", button.Id);
                    builder.AddAttribute(b++, "data-tracking-id", button.TrackingId);
                    // Exported pages close the popup from this mark; the consent runtime drops these
                    // buttons for its own.
                    if (linkType == "ClosePopup")
                    {
                        builder.AddAttribute(b++, "data-evnobex-popup-close", "");
                    }
                    if (popupTarget != null)
                    {
                        // The popup slug goes on the wrapper, so exported pages can find the popup
                        // a button opens.
                        builder.AddAttribute(b++, "data-popup-target", pageSlug ?? "");
                    }

                    // Click handlers exist only in View mode. target is a local copy so that the
                    // lambda captures this button's popup.
                    if (popupTarget != null && Mode == LandingPageMode.View)
                    {
                        var target = popupTarget;
                        builder.AddAttribute(b++, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OpenPopupPreview(target)));
                    }
                    else if (linkType == "ClosePopup" && Mode == LandingPageMode.View)
                    {
                        builder.AddAttribute(b++, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => ClosePopupPreview()));
                    }

                    // Spacing goes on the wrapper div, not on the button component.
                    var spacing = BuildSpacingStyle(button);
                    if (spacing.Length > 0)
                    {
                        builder.AddAttribute(b++, "style", spacing);
                    }
                    if (Mode == LandingPageMode.Edit)
                    {
                        builder.AddMarkupContent(b++, DragHandleMarkup);
                    }

                    // Optional parameters are passed only when they are non-empty, so the button
                    // keeps its own defaults otherwise.
                    builder.OpenComponent<EvnobexButton>(b++);
                    builder.AddAttribute(b++, "Mode", EvnobexButtonMode.HttpLink);
                    builder.AddAttribute(b++, "Text", GetSubFieldValue(button, "text"));
                    builder.AddAttribute(b++, "Href", effectiveHref);
                    builder.AddAttribute(b++, "OpenInNewTab", openInNewTab && Mode != LandingPageMode.Edit);
                    builder.AddAttribute(b++, "Variant", variant);
                    builder.AddAttribute(b++, "Size", size);
                    builder.AddAttribute(b++, "TextStyle", textStyle);
                    builder.AddAttribute(b++, "IconPosition", iconPosition);
                    builder.AddAttribute(b++, "AnimatedBorder", animatedBorder);
                    builder.AddAttribute(b++, "AnimationMode", animationMode);
                    if (!string.IsNullOrEmpty(icon))
                    {
                        builder.AddAttribute(b++, "Icon", icon);
                    }
                    if (!string.IsNullOrEmpty(baseColor))
                    {
                        builder.AddAttribute(b++, "ButtonBaseColor", baseColor);
                    }
                    if (!string.IsNullOrEmpty(fontColor))
                    {
                        builder.AddAttribute(b++, "ButtonFontColor", fontColor);
                    }
                    if (!string.IsNullOrEmpty(cssClass))
                    {
                        builder.AddAttribute(b++, "CssClass", cssClass);
                    }
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // Closes the row once the run of buttons ends or the list runs out.
                builder.CloseElement();
            }
        }
    };
}
