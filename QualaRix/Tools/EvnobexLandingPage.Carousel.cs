/*
 * Runs the carousel playback bar and several editor actions of the landing-page editor. Each
 * carousel's position, play flag and last wheel time are kept in dictionaries keyed by section id
 * (_carouselIndex, _carouselPlayState, _carouselWheelGuard). The buttons, keys and wheel all lead
 * into CarouselStep or CarouselRestart, which store the new index and call StateHasChanged so the
 * bar re-renders. Background edits change _doc.Background at once, while a 500 ms debounce records
 * one undo command per burst of changes, starting from the snapshot held in _bgPendingBefore.
 * JSInvokable methods let script code report image selection, drag moves, CSS property edits,
 * alignment and grid column widths; each one updates _doc or the selection fields and then asks
 * for a render.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Evnobex.Components.Animation;
using Evnobex.Components.Common;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Renders the carousel's playback controls (restart/previous/play-pause/next +
        /// x-of-y counter) as a bar positioned absolutely over the carousel surface.
        /// </summary>
        private void RenderCarouselPlaybackControls(
            RenderTreeBuilder builder,
            int seqStart,
            string sectionId,
            LandingPageCarouselSettings cs,
            int slideCount,
            int currentIndex,
            bool isPlaying)
        {
            // Sequence numbers start at seqStart and rise by one per builder call, so this bar
            // uses 33 numbers (seqStart to seqStart+32). The caller must reserve that range. Every
            // attribute is emitted on every render, so the numbering never shifts between renders.
            int b = seqStart;
            builder.OpenElement(b++, "div");
            builder.AddAttribute(b++, "class", "evnobex-lp-carousel-playback");
            builder.AddAttribute(b++, "style", "position:absolute;left:50%;bottom:16px;transform:translateX(-50%);display:flex;gap:8px;background:rgba(0,0,0,0.55);padding:6px 10px;border-radius:24px;z-index:10;");
            builder.OpenElement(b++, "button");
            builder.AddAttribute(b++, "type", "button");
            builder.AddAttribute(b++, "class", "evnobex-lp-carousel-playback-btn");
            builder.AddAttribute(b++, "title", "Restart");
            // The lambda captures sectionId, so each carousel's bar restarts only its own section.
            builder.AddAttribute(b++, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => CarouselRestart(sectionId)));
            builder.AddMarkupContent(b++, "<i class=\"bi bi-skip-backward-fill\"></i>");
            builder.CloseElement();
            builder.OpenElement(b++, "button");
            builder.AddAttribute(b++, "type", "button");
            builder.AddAttribute(b++, "class", "evnobex-lp-carousel-playback-btn");
            builder.AddAttribute(b++, "title", "Previous");
            // The attribute is added even when it is false, which keeps the sequence numbers
            // fixed. Previous is disabled only on the first slide with Loop off; with Loop on,
            // CarouselStep wraps from 0 to the last slide instead.
            builder.AddAttribute(b++, "disabled", !cs.Loop && currentIndex == 0);
            // slideCount and cs.Loop are captured from this render. A click acts on the values of
            // the last render, not on any later change to the slide list.
            builder.AddAttribute(b++, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => CarouselStep(sectionId, slideCount, cs.Loop, -1)));
            builder.AddMarkupContent(b++, "<i class=\"bi bi-chevron-left\"></i>");
            builder.CloseElement();
            builder.OpenElement(b++, "button");
            builder.AddAttribute(b++, "type", "button");
            builder.AddAttribute(b++, "class", "evnobex-lp-carousel-playback-btn");
            // isPlaying comes from GetCarouselIsPlaying, so the title and the icon below both show
            // the stored flag, or AutoPlay when no flag has been stored yet.
            builder.AddAttribute(b++, "title", isPlaying ? "Pause" : "Play");
            builder.AddAttribute(b++, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => CarouselTogglePlay(sectionId, cs)));
            builder.AddMarkupContent(b++, isPlaying ? "<i class=\"bi bi-pause-fill\"></i>" : "<i class=\"bi bi-play-fill\"></i>");
            builder.CloseElement();
            builder.OpenElement(b++, "button");
            builder.AddAttribute(b++, "type", "button");
            builder.AddAttribute(b++, "class", "evnobex-lp-carousel-playback-btn");
            builder.AddAttribute(b++, "title", "Next");
            // With zero slides, 0 >= -1 holds, so Next is disabled whenever Loop is off.
            builder.AddAttribute(b++, "disabled", !cs.Loop && currentIndex >= slideCount - 1);
            builder.AddAttribute(b++, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => CarouselStep(sectionId, slideCount, cs.Loop, 1)));
            builder.AddMarkupContent(b++, "<i class=\"bi bi-chevron-right\"></i>");
            builder.CloseElement();
            builder.OpenElement(b++, "span");
            builder.AddAttribute(b++, "class", "evnobex-lp-carousel-playback-counter");
            builder.AddAttribute(b++, "style", "color:#fff;align-self:center;font-size:12px;padding:0 6px;");
            // The counter is 1-based: index 2 of 5 slides shows "3 / 5".
            builder.AddContent(b++, $"{currentIndex + 1} / {slideCount}");
            builder.CloseElement();
            // Closes the outer bar div opened at seqStart.
            builder.CloseElement();
        }


        /// <summary>Current 0-based slide index for a carousel section.</summary>
        private int GetCarouselIndex(string sectionId)
            => _carouselIndex.TryGetValue(sectionId, out var v) ? v : 0;

        /// <summary>True when the carousel is in playing state; falls back to the AutoPlay setting.</summary>
        private bool GetCarouselIsPlaying(string sectionId, LandingPageCarouselSettings cs)
            => _carouselPlayState.TryGetValue(sectionId, out var v) ? v : cs.AutoPlay;

        /// <summary>
        /// Stores the latest slide index for a carousel so the playback
        /// controls reflect the current position.
        /// </summary>
        private void OnCarouselIndexChanged(string sectionId, int idx)
        {
            // Overwrites any index set by the buttons or keys. The value is stored as given, with
            // no range check against the slide count.
            _carouselIndex[sectionId] = idx;
            StateHasChanged();
        }

        /// <summary>
        /// Handle a click on the prev/next playback button and the matching
        /// keyboard shortcut. Wraps around when looping, otherwise clamps.
        /// </summary>
        private void CarouselStep(string sectionId, int slideCount, bool loop, int delta)
        {
            // A count of zero or less returns with no change. This also keeps the modulo below
            // from dividing by zero.
            if (slideCount <= 0) return;
            int current = GetCarouselIndex(sectionId);
            int next = current + delta;
            if (loop)
            {
                // C# % keeps the sign of the left operand, so the double modulo is needed to wrap
                // negatives. With 5 slides, stepping -1 from 0 gives -1 % 5 = -1, then (-1 + 5) %
                // 5 = 4. Stepping +1 from 4 gives 5 % 5 = 0.
                next = ((next % slideCount) + slideCount) % slideCount;
            }
            else
            {
                // Without looping, the ends are no-ops: with 5 slides, 0 - 1 clamps to 0 and 4 + 1
                // clamps to 4.
                next = Math.Clamp(next, 0, slideCount - 1);
            }
            // Only the index changes; the play flag in _carouselPlayState is left as it is.
            _carouselIndex[sectionId] = next;
            StateHasChanged();
        }

        /// <summary>Restart from slide 0.</summary>
        private void CarouselRestart(string sectionId)
        {
            // Restart resets the position only; a paused carousel stays paused.
            _carouselIndex[sectionId] = 0;
            StateHasChanged();
        }

        /// <summary>
        /// Toggle the play/pause flag for the carousel and re-render the icon.
        /// </summary>
        private void CarouselTogglePlay(string sectionId, LandingPageCarouselSettings cs)
        {
            // Before the first toggle there is no entry, so the current value is cs.AutoPlay. With
            // AutoPlay true, the first click stores false. From then on the stored flag overrides
            // the setting.
            bool current = GetCarouselIsPlaying(sectionId, cs);
            _carouselPlayState[sectionId] = !current;
            StateHasChanged();
        }

        /// <summary>
        /// Keyboard handler attached to the carousel surface. Arrow Left/Up
        /// and Page Up go to the previous slide, Right/Down, Page Down and
        /// Space go to the next, Home restarts at 0, End jumps to the last slide.
        /// </summary>
        private void OnCarouselKeyDown(KeyboardEventArgs e, string sectionId, int slideCount, bool loop)
        {
            // Compares KeyboardEventArgs.Key, where the space bar reports " ". Any key not listed
            // is ignored.
            switch (e.Key)
            {
                case "ArrowRight":
                case "ArrowDown":
                case "PageDown":
                case " ":
                    CarouselStep(sectionId, slideCount, loop, 1);
                    break;
                case "ArrowLeft":
                case "ArrowUp":
                case "PageUp":
                    CarouselStep(sectionId, slideCount, loop, -1);
                    break;
                case "Home":
                    CarouselRestart(sectionId);
                    break;
                case "End":
                    // End writes the index directly instead of going through CarouselStep. The
                    // slideCount check keeps an empty carousel from being set to -1.
                    if (slideCount > 0) { _carouselIndex[sectionId] = slideCount - 1; StateHasChanged(); }
                    break;
            }
        }

        /// <summary>
        /// Wheel handler on the carousel surface. A 350ms guard keeps a slow
        /// trackpad scroll from flinging through every slide. Horizontal
        /// wheel deltas are mapped to the index too when they dominate.
        /// </summary>
        private void OnCarouselWheel(WheelEventArgs e, string sectionId, int slideCount, bool loop)
        {
            // Events whose deltas are both below 1 on each axis are dropped before they can use up
            // the guard window.
            if (Math.Abs(e.DeltaY) < 1 && Math.Abs(e.DeltaX) < 1) return;
            var now = DateTime.UtcNow;
            // The guard is kept per section, so scrolling one carousel does not block another.
            if (_carouselWheelGuard.TryGetValue(sectionId, out var last))
            {
                // Rejected events do not update the stored time, so the 350 ms window counts from
                // the last accepted step. Events at 0, 200 and 400 ms give steps at 0 and 400.
                if ((now - last).TotalMilliseconds < 350) return;
            }
            _carouselWheelGuard[sectionId] = now;
            // The axis with the larger magnitude wins, and ties go to DeltaY. DeltaY 3 with DeltaX
            // -40 uses -40.
            double delta = Math.Abs(e.DeltaY) >= Math.Abs(e.DeltaX) ? e.DeltaY : e.DeltaX;
            // Only the sign is used, so each accepted event moves exactly one slide whatever the
            // magnitude; -40 means previous.
            CarouselStep(sectionId, slideCount, loop, delta > 0 ? 1 : -1);
        }


        /// <summary>
        /// Wraps the Custom-block HTML body in a div marked with
        /// `data-field-key="body"`, followed by the section's sub-components.
        /// </summary>
        private RenderFragment RenderCustom(LandingPageSection s) => builder =>
        {
            // The body value is added with AddMarkupContent, so any tags in it render as elements
            // rather than text.
            var bodyHtml = GetFieldValue(s, "body");
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "data-field-key", "body");
            builder.AddMarkupContent(2, bodyHtml);
            builder.CloseElement();
            // Sub-components are added after the body div, as a nested fragment at sequence 3.
            builder.AddContent(3, RenderSubComponents(s));
        };

        private RenderFragment RenderSubComponents(LandingPageSection s)
        {
            // Only entries with a null or empty ParentSubComponentId are passed on, so items
            // placed in grid cells are left out of this list.
            var topLevel = s.SubComponents.Where(sc => string.IsNullOrEmpty(sc.ParentSubComponentId)).ToList();
            return RenderSubComponentsList(s, topLevel);
        }

        private static EvnobexBackgroundStyle ParseBgStyle(string styleName)
            => Enum.TryParse<EvnobexBackgroundStyle>(styleName, out var style) ? style : EvnobexBackgroundStyle.Circles;

        /// <summary>
        /// Inline CSS for the preview surface when the page background is an
        /// enabled image background; empty otherwise.
        /// </summary>
        private string GetPreviewBackgroundStyle()
        {
            var bg = _doc.Background;
            // Returns an empty string when there is no background, when it is disabled, or when
            // its mode is not Image.
            if (bg == null || !bg.Enabled || bg.Mode != LandingPageBackgroundMode.Image) return "";

            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(bg.ImageUrl))
            {
                // The URL is wrapped in single quotes. It is left out when blank, so only the
                // color and layout properties then apply.
                parts.Add("background-image:url('" + bg.ImageUrl + "')");
            }
            // The four layout properties are always written. A blank setting takes the fallback:
            // BackgroundSize "Contain" gives "background-size:contain", and "" gives
            // "background-size:cover".
            parts.Add("background-size:" + BgEnumToCss(bg.BackgroundSize, "cover"));
            parts.Add("background-position:" + BgEnumToCss(bg.BackgroundPosition, "center"));
            parts.Add("background-repeat:" + BgEnumToCss(bg.BackgroundRepeat, "no-repeat"));
            parts.Add("background-attachment:" + BgEnumToCss(bg.BackgroundAttachment, "scroll"));
            if (!string.IsNullOrWhiteSpace(bg.ImageBackgroundColor))
            {
                parts.Add("background-color:" + bg.ImageBackgroundColor);
            }
            // With no URL and no color this returns
            // "background-size:cover;background-position:center;background-repeat:no-repeat;background-attachment:scroll;".
            return string.Join(";", parts) + ";";
        }

        /// <summary>Maps a background enum name to its CSS keyword; a CSS value passes through, blank gives the fallback.</summary>
        private static string BgEnumToCss(string enumName, string fallback) => enumName switch
        {
            "Cover" => "cover",
            "Contain" => "contain",
            "Auto" => "auto",
            "Center" => "center",
            "Top" => "top",
            "Bottom" => "bottom",
            "Left" => "left",
            "Right" => "right",
            "TopLeft" => "top left",
            "TopRight" => "top right",
            "BottomLeft" => "bottom left",
            "BottomRight" => "bottom right",
            "NoRepeat" => "no-repeat",
            "Repeat" => "repeat",
            "RepeatX" => "repeat-x",
            "RepeatY" => "repeat-y",
            "Space" => "space",
            "Round" => "round",
            "Scroll" => "scroll",
            "Fixed" => "fixed",
            "Local" => "local",
            _ => string.IsNullOrWhiteSpace(enumName) ? fallback : enumName,
        };

        // Background settings as they were before the first change of the pending debounced burst.
        private LandingPageBackgroundConfig? _bgPendingBefore;

        /// <summary>
        /// Unlike the slider setters below, toggling Enabled records an undo command at once, with
        /// no debounce.
        /// </summary>
        private void OnBackgroundEnabledChanged(bool enabled)
        {
            // The clone is taken before any change, so the command's before-state is not changed
            // by the lines below. It is null when no background existed yet.
            var before = _doc.Background?.Clone();
            if (enabled)
            {
                // Enabling creates a default config when none exists. Disabling only clears the
                // flag and keeps all other settings.
                _doc.Background ??= new LandingPageBackgroundConfig();
                _doc.Background.Enabled = true;
            }
            else if (_doc.Background != null)
            {
                _doc.Background.Enabled = false;
            }
            // Both sides of the command are clones, so later edits to _doc.Background do not alter
            // the recorded states.
            _undoRedo.Push(new LpChangeBackgroundCommand(before, _doc.Background?.Clone()));
            NotifyDocumentChanged();
        }

        private void SetBackgroundMode(LandingPageBackgroundMode mode)
        {
            // With no background these setters do nothing; only OnBackgroundEnabledChanged creates
            // one.
            if (_doc.Background == null) return;
            // ??= keeps the state from before the first change of a burst. Later changes in the
            // same burst leave it as it is, so undo goes back past the whole burst.
            _bgPendingBefore ??= _doc.Background.Clone();
            _doc.Background.Mode = mode;
            OnBackgroundPropertyChanged();
        }

        private void OnBgAnimationStyleChanged(string style)
        {
            if (_doc.Background == null) return;
            // Same burst capture as SetBackgroundMode; the style name is stored as given.
            _bgPendingBefore ??= _doc.Background.Clone();
            _doc.Background.AnimationStyle = style;
            OnBackgroundPropertyChanged();
        }

        private void OnBgSpeedChangedSlider(double v)
        {
            if (_doc.Background == null) return;
            // Slider drags fire many calls, and every call after the first reuses the captured
            // before-state.
            _bgPendingBefore ??= _doc.Background.Clone();
            _doc.Background.Speed = v;
            OnBackgroundPropertyChanged();
        }

        private void OnBgScaleChangedSlider(double v)
        {
            if (_doc.Background == null) return;
            // Same burst capture as the speed slider.
            _bgPendingBefore ??= _doc.Background.Clone();
            _doc.Background.Scale = v;
            OnBackgroundPropertyChanged();
        }

        private void OnBgIntensityChangedSlider(double v)
        {
            if (_doc.Background == null) return;
            // Same burst capture as the speed slider.
            _bgPendingBefore ??= _doc.Background.Clone();
            _doc.Background.Intensity = v;
            OnBackgroundPropertyChanged();
        }

        /// <summary>
        /// Updates the preview right away and records an undo entry once the
        /// background settings have been left alone for 500ms.
        /// </summary>
        private void OnBackgroundPropertyChanged()
        {
            // Cancelling the previous token restarts the 500 ms window. Changes at 0, 200 and 450
            // ms give a single command at about 950 ms, holding the state from before 0 ms and
            // after 450 ms.
            _bgDebounceTimer?.Cancel();
            _bgDebounceTimer = new CancellationTokenSource();
            var token = _bgDebounceTimer.Token;
            // The after-state is copied now, at the time of this change, not when the timer fires.
            var snapshot = _doc.Background?.Clone();
            // Passing the token to ContinueWith cancels the continuation when the token is
            // cancelled before the delay ends. The check inside covers a cancel that happens after
            // the delay has finished.
            Task.Delay(500, token).ContinueWith(_ =>
            {
                if (token.IsCancellationRequested) return;
                // The continuation runs off the renderer's context, so the undo push and the
                // render are sent back through InvokeAsync.
                InvokeAsync(() =>
                {
                    _undoRedo.Push(new LpChangeBackgroundCommand(_bgPendingBefore, snapshot));
                    // Clearing the field lets the next change start a new burst with a fresh
                    // before-state.
                    _bgPendingBefore = null;
                    NotifyDocumentChanged();
                    StateHasChanged();
                });
            }, token);
            // The preview is notified right away, even though the undo entry comes later.
            NotifyDocumentChanged();
        }

        private void AddCarouselImageFromUrl()
        {
            // Needs both a selected section and a non-blank URL in the input.
            if (_selectedSection == null || string.IsNullOrWhiteSpace(_carouselNewImageUrl)) return;

            // Takes the highest Order among all sub-components plus one: orders 0, 1 and 4 give 5
            // and the title "Slide 6". An empty section gives 0 and "Slide 1".
            int order = _selectedSection.SubComponents.Count > 0
                ? _selectedSection.SubComponents.Max(c => c.Order) + 1
                : 0;
            var item = LandingPageTemplates.CreateCarouselItem(order, _carouselNewImageUrl, $"Slide {order + 1}", "");
            // The item reaches the section only through the command passed to _undoRedo.Execute;
            // this method never touches SubComponents itself.
            _undoRedo.Execute(new LpAddSubComponentCommand(_selectedSection.Id, item), _doc);
            // The section is marked expanded, and the URL input is cleared so the same slide is
            // not added twice.
            _expandedSections.Add(_selectedSection.Id);
            _carouselNewImageUrl = "";
            NotifyDocumentChanged();
        }

        [JSInvokable]
        public void OnImageSelected(string sectionId, string fieldKey, string subComponentId)
        {
            // An unknown section id is ignored, and the selection is left unchanged.
            var section = _doc.Sections.FirstOrDefault(s => s.Id == sectionId);
            if (section == null) return;

            // A sub-component id takes priority; without one, the section itself is the selected
            // component.
            string componentId = !string.IsNullOrEmpty(subComponentId) ? subComponentId : sectionId;
            // Computed before the fields are overwritten, since it compares the old selection with
            // the new one.
            bool selectionChanged = _selectedComponentId != componentId || _selectedSectionId != sectionId;

            _selectedSectionId = sectionId;
            _selectedSection = section;
            _selectedComponentId = componentId;
            // The field key is kept for section-level images only. For sub-components, the key
            // goes to _selectedSubFieldKey, and only when IsCardSubField accepts the pair.
            _selectedFieldKey = string.IsNullOrEmpty(subComponentId) ? fieldKey : null;
            _selectedSubFieldKey = !string.IsNullOrEmpty(subComponentId) && IsCardSubField(subComponentId, fieldKey)
                ? fieldKey
                : null;

            // Popovers close only when the selection moves to another component or section.
            // Clicking the same image again keeps them open.
            if (selectionChanged)
            {
                _showFontSizePopover = false;
                _showButtonFontSizePopover = false;
                _showTextWidthPopover = false;
                _showGridColsPopover = false;
                _showGridRowsPopover = false;
                _showGridGapPopover = false;
                _showGridWidthPopover = false;
                _showImageUrlPopover = false;
                _showSpacingMarginPopover = false;
                _showSpacingPaddingPopover = false;
                _showImageWidthPopover = false;
                _showImageHeightPopover = false;
            }

            _rightPanelCollapsed = false;

            if (!string.IsNullOrEmpty(subComponentId))
            {
                var sub = section.SubComponents.FirstOrDefault(c => c.Id == subComponentId);
                if (sub != null)
                {
                    // The dictionary and a default settings entry are created on first selection,
                    // so selecting an image adds an entry to the document even without any edit.
                    sub.ImageSettings ??= new Dictionary<string, LandingPageImageSettings>();
                    if (!sub.ImageSettings.TryGetValue(fieldKey, out var settings))
                    {
                        settings = new LandingPageImageSettings();
                        sub.ImageSettings[fieldKey] = settings;
                    }
                    // OpenSelectedImageFromLibrary uses this key and entity id to find the field
                    // again. If the sub-component is not found, the previous image selection
                    // stays.
                    _selectedImageFieldKey = fieldKey;
                    _selectedImageEntityId = subComponentId;
                    // This is the same instance stored in the document's dictionary, so edits to
                    // it change _doc directly.
                    _selectedImageSettings = settings;
                }
            }
            else
            {
                section.ImageSettings ??= new Dictionary<string, LandingPageImageSettings>();
                if (!section.ImageSettings.TryGetValue(fieldKey, out var settings))
                {
                    settings = new LandingPageImageSettings();
                    section.ImageSettings[fieldKey] = settings;
                }
                _selectedImageFieldKey = fieldKey;
                _selectedImageEntityId = sectionId;
                _selectedImageSettings = settings;
            }

            // Reloads whichever editor tab is showing the selection, so it follows the new target.
            if (_sidebarTab == "css")
            {
                LoadCssEditorContent();
            }
            else if (_sidebarTab == "html" && _htmlEditorMode == "selected")
            {
                LoadHtmlEditorContent();
            }
            // Called from script, so the render is scheduled through InvokeAsync.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Moves a sub-component to the top level of a section at the given
        /// index and renumbers the affected sections.
        /// </summary>
        [JSInvokable]
        public void MoveSubComponent(string subComponentId, string targetSectionId, int targetIndex)
        {
            // In read-only mode drops from script are ignored.
            if (ReadOnly) return;

            LandingPageSubComponent moving = null;
            LandingPageSection sourceSection = null;
            // Only each section's SubComponents list is searched, and the first section holding
            // the id wins.
            foreach (var section in _doc.Sections)
            {
                var match = section.SubComponents.FirstOrDefault(c => c.Id == subComponentId);
                if (match != null)
                {
                    moving = match;
                    sourceSection = section;
                    break;
                }
            }
            if (moving == null || sourceSection == null) return;

            var targetSection = _doc.Sections.FirstOrDefault(s => s.Id == targetSectionId);
            if (targetSection == null) return;

            // The item leaves any grid and is reset to cell 0. Items whose ParentSubComponentId
            // points at the moved item are not changed.
            moving.ParentSubComponentId = null;
            moving.CellIndex = 0;
            // The item is removed before insertion, so targetIndex counts positions in the list
            // without it.
            sourceSection.SubComponents.Remove(moving);
            // A same-section move needs no renumbering here, because the loop below renumbers the
            // target list anyway.
            if (!ReferenceEquals(sourceSection, targetSection))
            {
                for (int i = 0; i < sourceSection.SubComponents.Count; i++)
                {
                    sourceSection.SubComponents[i].Order = i;
                }
            }

            // Out-of-range indexes are clamped: -3 becomes 0, and 99 in a list of 4 becomes 4,
            // which appends.
            int insertAt = Math.Clamp(targetIndex, 0, targetSection.SubComponents.Count);
            targetSection.SubComponents.Insert(insertAt, moving);
            // Order is set to the list position for every entry, grid children included.
            for (int i = 0; i < targetSection.SubComponents.Count; i++)
            {
                targetSection.SubComponents[i].Order = i;
            }

            _selectedComponentId = subComponentId;
            _selectedSectionId = targetSectionId;
            _selectedSection = targetSection;
            NotifyDocumentChanged();
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Moves a sub-component into a Grid cell, placing it after the
        /// cell's existing children. Grids cannot be nested this way.
        /// </summary>
        [JSInvokable]
        public void MoveSubComponentToCell(string subComponentId, string targetSectionId, string gridId, int cellIndex)
        {
            if (ReadOnly) return;

            LandingPageSubComponent subComp = null;
            LandingPageSection sourceSection = null;
            foreach (var section in _doc.Sections)
            {
                var match = section.SubComponents.FirstOrDefault(c => c.Id == subComponentId);
                if (match != null)
                {
                    subComp = match;
                    sourceSection = section;
                    break;
                }
            }
            if (subComp == null || sourceSection == null) return;
            // A grid cannot be moved into a cell, and no item can be dropped into itself, so grids
            // never nest.
            if (subComp.Id == gridId || subComp.SubComponentType == "Grid") return;

            var targetSection = _doc.Sections.FirstOrDefault(s => s.Id == targetSectionId);
            if (targetSection == null) return;

            var grid = targetSection.SubComponents.FirstOrDefault(c => c.Id == gridId);
            // The grid must be in the target section and have type "Grid"; cellIndex is not range
            // checked.
            if (grid == null || grid.SubComponentType != "Grid") return;

            subComp.ParentSubComponentId = gridId;
            subComp.CellIndex = cellIndex;
            // A same-section move keeps the item's list position. Only a move between sections
            // relocates it to the end of the target list.
            if (!ReferenceEquals(sourceSection, targetSection))
            {
                sourceSection.SubComponents.Remove(subComp);
                for (int i = 0; i < sourceSection.SubComponents.Count; i++)
                {
                    sourceSection.SubComponents[i].Order = i;
                }
                targetSection.SubComponents.Add(subComp);
            }

            var cellSiblings = targetSection.SubComponents
                .Where(c => c.ParentSubComponentId == gridId && c.CellIndex == cellIndex && c.Id != subComp.Id)
                .ToList();
            // Places the item after its cell siblings: sibling orders 2 and 7 give 8, and an empty
            // cell gives 0. Other entries are not renumbered.
            subComp.Order = (cellSiblings.Count > 0 ? cellSiblings.Max(c => c.Order) : -1) + 1;

            _selectedComponentId = subComponentId;
            _selectedSectionId = targetSectionId;
            _selectedSection = targetSection;
            NotifyDocumentChanged();
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Sets a single CSS property for the given selector inside the
        /// page's global CSS, recording the change for undo.
        /// </summary>
        [JSInvokable]
        public void ApplyElementCssProperty(string cssSelector, string cssProperty, string cssValue)
        {
            if (ReadOnly) return;

            // Takes the selector's current rule body, sets one property in it, then merges the
            // body back into the global CSS.
            string innerCss = ExtractElementCssFromGlobal(cssSelector);
            innerCss = UpsertInnerCssProperty(innerCss, cssProperty, cssValue);
            string newGlobalCss = MergeElementCssIntoGlobalCss(cssSelector, innerCss, _doc.GlobalCss);
            // An unchanged result records no undo entry and sends no change notice.
            if (newGlobalCss != _doc.GlobalCss)
            {
                _undoRedo.Execute(new LpChangeGlobalCssCommand(_doc.GlobalCss, newGlobalCss), _doc);
                NotifyDocumentChanged();
            }
            // The CSS editor is reloaded even when nothing changed, so it shows the current rule.
            LoadCssEditorContent();
            InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public void UpdateSubComponentAlignment(string subComponentId, string alignment)
        {
            foreach (var section in _doc.Sections)
            {
                var sub = section.SubComponents.FirstOrDefault(s => s.Id == subComponentId);
                if (sub == null) continue;

                // Only an existing "alignment" field is updated; its value is assigned directly
                // rather than through _undoRedo.
                var alignmentField = sub.Fields.FirstOrDefault(f => f.Key == "alignment");
                if (alignmentField != null)
                {
                    alignmentField.Value = alignment;
                    NotifyDocumentChanged();
                    if (_sidebarTab == "css")
                    {
                        LoadCssEditorContent();
                    }
                    InvokeAsync(StateHasChanged);
                }
                // Stops after the first section holding the id, even when it has no alignment
                // field.
                return;
            }
        }

        [JSInvokable]
        public void UpdateGridColumnWidths(string subComponentId, string csv)
        {
            // Read-only mode and a blank csv both leave the widths alone.
            if (ReadOnly || string.IsNullOrWhiteSpace(csv)) return;

            foreach (var section in _doc.Sections)
            {
                var sub = section.SubComponents.FirstOrDefault(s => s.Id == subComponentId);
                if (sub == null) continue;

                var widthsField = sub.Fields.FirstOrDefault(f => f.Key == "column_widths");
                if (widthsField == null) return;
                // A missing field or an unchanged value records nothing.
                if (widthsField.Value == csv) return;

                // A null old value is recorded as an empty string, so undo restores "" rather than
                // null.
                var command = new LpChangeFieldValueCommand(subComponentId, "column_widths", "Column Widths", widthsField.Value ?? "", csv);
                _undoRedo.Execute(command, _doc);
                NotifyDocumentChanged();
                InvokeAsync(StateHasChanged);
                return;
            }
        }

        /// <summary>
        /// Replaces the declaration of <paramref name="property"/> in a rule
        /// body, or appends it when the property is not present yet.
        /// </summary>
        private static string UpsertInnerCssProperty(string innerCss, string property, string value)
        {
            // Multiline mode makes the pattern match a whole line holding only this declaration,
            // with an optional ";". Because it is anchored at the line start, "color" does not
            // match a "background-color" line.
            string pattern = @"(?m)^\s*" + Regex.Escape(property) + @"\s*:[^;\n]*;?\s*$";
            string declaration = $"  {property}: {value};";
            if (Regex.IsMatch(innerCss, pattern))
            {
                // Replaces every matching line: "  color: red;\n  margin: 0;" with color=blue
                // gives "  color: blue;\n  margin: 0;".
                return Regex.Replace(innerCss, pattern, declaration);
            }
            // Otherwise the declaration is appended on a new line after trailing whitespace is
            // trimmed. An empty body gives only "  color: blue;".
            return !string.IsNullOrWhiteSpace(innerCss)
                ? innerCss.TrimEnd() + "\n" + declaration
                : declaration;
        }

        /// <summary>
        /// Returns the body of the <paramref name="selector"/> rule in the
        /// editor content; without such a rule, the non-comment lines indented.
        /// </summary>
        private static string ExtractInnerCssFromEditorContent(string content, string selector)
        {
            // The selector must be followed by exactly " {"; a rule written as "a{" is not found
            // here.
            int selectorStart = content.IndexOf(selector + " {", StringComparison.Ordinal);
            if (selectorStart >= 0)
            {
                int open = content.IndexOf('{', selectorStart);
                if (open >= 0)
                {
                    // Counting braces keeps nested blocks inside the body: "a { x { y } z }" gives
                    // "x { y } z". When the braces never balance, close stays at content.Length
                    // and the rest of the content is returned.
                    int depth = 0;
                    int close = content.Length;
                    for (int i = open; i < content.Length; i++)
                    {
                        if (content[i] == '{') depth++;
                        else if (content[i] == '}') depth--;
                        if (depth == 0)
                        {
                            close = i;
                            break;
                        }
                    }
                    return content.Substring(open + 1, close - open - 1).Trim();
                }
            }

            var lines = content.Split('\n')
                .Where(l => !l.TrimStart().StartsWith("/*") && !string.IsNullOrWhiteSpace(l))
                .Select(l => "  " + l.Trim());
            return string.Join("\n", lines);
        }

        private void OnImageSettingsChanged()
        {
            // Image settings are edited in place on the document's own instance, so only a change
            // notice is needed.
            NotifyDocumentChanged();
        }

        /// <summary>
        /// Opens the image library for the currently selected image field and
        /// writes the picked URL back into that field.
        /// </summary>
        private void OpenSelectedImageFromLibrary()
        {
            // Needs the key and entity id set by OnImageSelected.
            if (_selectedImageFieldKey == null || _selectedImageEntityId == null) return;

            LandingPageField field = null;
            LandingPageSubComponent owner = null;
            foreach (var section in _doc.Sections)
            {
                // A section id match is checked before that section's sub-components, and owner
                // stays null for section-level fields.
                if (section.Id == _selectedImageEntityId)
                {
                    field = section.Fields.FirstOrDefault(f => f.Key == _selectedImageFieldKey);
                    break;
                }
                var sub = section.SubComponents.FirstOrDefault(c => c.Id == _selectedImageEntityId);
                if (sub != null)
                {
                    owner = sub;
                    field = sub.Fields.FirstOrDefault(f => f.Key == _selectedImageFieldKey);
                    break;
                }
            }
            // Without a matching field the library is not opened.
            if (field == null) return;

            // Locals are copied for the callback, which runs after this method has returned.
            var capturedField = field;
            var capturedSub = owner;
            OpenImageLibrary("bgimage-props", url =>
            {
                OnFieldChanged(capturedField, url);
                // Dimensions are detected only for Image sub-components; the task is started and
                // not awaited.
                if (capturedSub != null && capturedSub.SubComponentType == "Image")
                {
                    _ = DetectImageDimensionsAsync(capturedSub, url);
                }
                StateHasChanged();
            });
        }

        private void OpenImageFromLibrary(LandingPageSubComponent img)
        {
            OpenImageLibrary("image-src", url =>
            {
                var srcField = img.Fields.FirstOrDefault(f => f.Key == "src");
                // A sub-component without a "src" field ignores the picked URL.
                if (srcField == null) return;
                _ = ApplyImageFromLibraryAsync(img, srcField, url);
            });
        }

        private async Task ApplyImageFromLibraryAsync(LandingPageSubComponent img, LandingPageField field, string url)
        {
            // When ConfirmDiscardBptiSourceAsync returns false, the popover closes and the field
            // keeps its old value.
            if (!await ConfirmDiscardBptiSourceAsync(img, "src", url))
            {
                _showImageUrlPopover = false;
                StateHasChanged();
                return;
            }
            OnFieldChanged(field, url);
            _showImageUrlPopover = false;
            StateHasChanged();
            // The new URL is rendered first, then dimension detection is awaited.
            await DetectImageDimensionsAsync(img, url);
        }

        private void ToggleImageUrlPopover()
        {
            // Flips the popover flag; OnImageSelected also clears it when the selection changes.
            _showImageUrlPopover = !_showImageUrlPopover;
            StateHasChanged();
        }
    }
}
