/*
 * Renders the side panel that edits the selected connection's mapping, and holds the handlers that
 * edit the active flow's connections, steps, ports, filters and flow names. Most edits follow one
 * pattern: find the item by Id in _activeFlow, replace it with a record `with` copy, point the
 * selection field (_selectedConnection or _selectedStep) at the new instance, then call
 * MarkUnsaved. Enabling or disabling a step or port also pushes the flow to the canvas. The
 * mapping panel's event handlers capture the mapping as it stood at render time and send their
 * edited copies through UpdateConnectionMapping. Renaming a flow starts with StartRenamingFlow,
 * which sets the target and value; CommitFlowRename or CancelFlowRename then clears that state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using QualaRix.DataFlow;

namespace Evnobex.Components.Tools;

public partial class EvnobexDataFlow : ComponentBase
{
    // ── Connection Mapping Panel ──

    private RenderFragment RenderMappingPanel() => builder =>
    {
        // With no selected connection or no active flow the fragment emits nothing, so the panel
        // simply vanishes on the next render.
        if (_selectedConnection is null || _activeFlow is null) return;

        // seq is incremented on every builder call, so each element, attribute and content node in
        // one render gets its own number.
        int seq = 0;
        // FirstOrDefault yields null when the connection refers to a step id missing from the
        // flow; the Source and Target rows then show "?".
        var sourceStep = _activeFlow.Steps.FirstOrDefault(s => s.Id == _selectedConnection.SourceStepId);
        var targetStep = _activeFlow.Steps.FirstOrDefault(s => s.Id == _selectedConnection.TargetStepId);
        // A connection without a Mapping is shown with a fresh default config; that config is only
        // stored once an edit passes through UpdateConnectionMapping. Every handler below closes
        // over this same instance.
        var mapping = _selectedConnection.Mapping ?? new ConnectionMappingConfig();

        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "evnobex-df-panel-header");
        builder.AddContent(seq++, "Connection Mapping");
        builder.OpenElement(seq++, "button"); builder.AddAttribute(seq++, "class", "evnobex-df-btn-close");
        // Clearing the selection is enough to close the panel, because the guard at the top then
        // returns early.
        builder.AddAttribute(seq++, "onclick", EventCallback.Factory.Create(this, () => _selectedConnection = null));
        builder.AddContent(seq++, "×");
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-body");

        // Validation errors from design-time analysis
        if (_validationResults.TryGetValue(_selectedConnection.Id, out var valErrors))
        {
            // Validation results are keyed by connection Id, and every entry for this connection
            // becomes one message line.
            foreach (var err in valErrors)
            {
                // Only Error and Warning have their own styles; any other severity falls back to
                // the info class and icon.
                var severityClass = err.Severity switch
                {
                    ValidationSeverity.Error => "evnobex-df-validation-error",
                    ValidationSeverity.Warning => "evnobex-df-validation-warning",
                    _ => "evnobex-df-validation-info"
                };
                var icon = err.Severity switch
                {
                    ValidationSeverity.Error => "✘",
                    ValidationSeverity.Warning => "⚠",
                    _ => "ℹ"
                };
                builder.OpenElement(seq++, "div");
                builder.AddAttribute(seq++, "class", "evnobex-df-validation-msg " + severityClass);
                // For example, a Warning with Code "M1" and Message "No fields" renders as "⚠ [M1]
                // No fields".
                builder.AddContent(seq++, $"{icon} [{err.Code}] {err.Message}");
                builder.CloseElement();
            }
        }

        builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
        builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Source"); builder.CloseElement();
        builder.OpenElement(seq++, "span"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-value");
        builder.AddContent(seq++, sourceStep?.Name ?? "?");
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
        builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Target"); builder.CloseElement();
        builder.OpenElement(seq++, "span"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-value");
        builder.AddContent(seq++, targetStep?.Name ?? "?");
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
        builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Mapping Mode"); builder.CloseElement();
        // In read-only mode the select is disabled, and UpdateConnectionMapping refuses edits on
        // its own as well.
        builder.OpenElement(seq++, "select"); builder.AddAttribute(seq++, "disabled", ReadOnly);
        builder.AddAttribute(seq++, "value", mapping.Mode.ToString());
        builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // Option values are the enum names, so TryParse round-trips them; a value that does
            // not parse is ignored and the mode stays unchanged.
            if (Enum.TryParse<MappingMode>(e.Value?.ToString(), out var m))
                UpdateConnectionMapping(mapping with { Mode = m });
        }));
        foreach (var m in Enum.GetValues<MappingMode>())
        {
            builder.OpenElement(seq++, "option");
            builder.AddAttribute(seq++, "value", m.ToString());
            // Friendly labels for the known modes; any other member falls back to its enum name.
            builder.AddContent(seq++, m switch
            {
                MappingMode.PassThrough => "Pass Through",
                MappingMode.FieldMap => "Field Map",
                MappingMode.Template => "Template ({{field}})",
                MappingMode.Attachment => "Attachment",
                MappingMode.FormatExport => "Format Export",
                _ => m.ToString()
            });
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
        builder.OpenElement(seq++, "button"); builder.AddAttribute(seq++, "class", "evnobex-df-btn evnobex-df-btn-sm");
        // The button is disabled while _isDiscoveringSchema is true, and its label switches to a
        // spinner with "Discovering...".
        builder.AddAttribute(seq++, "disabled", _isDiscoveringSchema);
        builder.AddAttribute(seq++, "onclick", EventCallback.Factory.Create(this, DiscoverSchemaAsync));
        if (_isDiscoveringSchema)
        {
            builder.OpenElement(seq++, "span"); builder.AddAttribute(seq++, "class", "evnobex-df-spinner"); builder.CloseElement();
            builder.AddContent(seq++, " Discovering...");
        }
        else
            builder.AddContent(seq++, "🔍 Discover Fields");
        builder.CloseElement();
        builder.CloseElement();

        // The discovered field list is shown whatever the mapping mode; a key field gets an extra
        // "PK" badge.
        if (_discoveredSchema is not null)
        {
            builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-section");
            builder.AddContent(seq++, $"Source Fields ({_discoveredSchema.Fields.Count})");
            builder.CloseElement();
            foreach (var f in _discoveredSchema.Fields)
            {
                builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-field-row");
                builder.OpenElement(seq++, "span"); builder.AddAttribute(seq++, "class", "evnobex-df-field-name");
                builder.AddContent(seq++, f.Name);
                builder.CloseElement();
                builder.OpenElement(seq++, "span"); builder.AddAttribute(seq++, "class", "evnobex-df-field-type");
                builder.AddContent(seq++, f.DataType);
                builder.CloseElement();
                if (f.IsKey)
                {
                    builder.OpenElement(seq++, "span"); builder.AddAttribute(seq++, "class", "evnobex-df-field-key");
                    builder.AddContent(seq++, "PK");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        // Each mode gets its own editor; PassThrough has no case, so nothing more is rendered for
        // it.
        switch (mapping.Mode)
        {
            case MappingMode.FieldMap:
                builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-section");
                builder.AddContent(seq++, $"Field Mappings ({mapping.FieldMappings.Count})");
                builder.CloseElement();
                for (int i = 0; i < mapping.FieldMappings.Count; i++)
                {
                    // idx is copied per iteration so every closure keeps its own row index;
                    // capturing i would give Count once the loop ends.
                    var fm = mapping.FieldMappings[i]; int idx = i;
                    builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-mapping-row");
                    builder.OpenElement(seq++, "input"); builder.AddAttribute(seq++, "type", "text");
                    builder.AddAttribute(seq++, "value", fm.SourceField);
                    builder.AddAttribute(seq++, "placeholder", "Source");
                    builder.AddAttribute(seq++, "readonly", ReadOnly);
                    builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                    {
                        // The list is copied and only the one entry is replaced by a record copy,
                        // so the captured mapping's list stays untouched. A null input value
                        // becomes "".
                        var l = new List<FieldMapping>(mapping.FieldMappings); l[idx] = l[idx] with { SourceField = e.Value?.ToString() ?? "" };
                        UpdateConnectionMapping(mapping with { FieldMappings = l });
                    }));
                    builder.CloseElement();
                    builder.OpenElement(seq++, "span"); builder.AddAttribute(seq++, "class", "evnobex-df-mapping-arrow"); builder.AddContent(seq++, "→"); builder.CloseElement();
                    builder.OpenElement(seq++, "input"); builder.AddAttribute(seq++, "type", "text");
                    builder.AddAttribute(seq++, "value", fm.TargetField);
                    builder.AddAttribute(seq++, "placeholder", "Target");
                    builder.AddAttribute(seq++, "readonly", ReadOnly);
                    builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                    {
                        var l = new List<FieldMapping>(mapping.FieldMappings); l[idx] = l[idx] with { TargetField = e.Value?.ToString() ?? "" };
                        UpdateConnectionMapping(mapping with { FieldMappings = l });
                    }));
                    builder.CloseElement();
                    // The remove button is only rendered when editing is allowed.
                    if (!ReadOnly)
                    {
                        builder.OpenElement(seq++, "button"); builder.AddAttribute(seq++, "class", "evnobex-df-btn-close");
                        builder.AddAttribute(seq++, "onclick", EventCallback.Factory.Create(this, () =>
                        {
                            // Removes by the index the row had at render time, working on a copy
                            // of the captured mapping's list.
                            var l = new List<FieldMapping>(mapping.FieldMappings); l.RemoveAt(idx);
                            UpdateConnectionMapping(mapping with { FieldMappings = l });
                        }));
                        builder.AddContent(seq++, "×"); builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                if (!ReadOnly)
                {
                    builder.OpenElement(seq++, "button"); builder.AddAttribute(seq++, "class", "evnobex-df-btn evnobex-df-btn-sm");
                    builder.AddAttribute(seq++, "onclick", EventCallback.Factory.Create(this, () =>
                    {
                        // Appends an empty source/target pair; with two mappings the list grows to
                        // three, the third one blank.
                        var l = new List<FieldMapping>(mapping.FieldMappings) { new("", "") };
                        UpdateConnectionMapping(mapping with { FieldMappings = l });
                    }));
                    builder.AddContent(seq++, "+ Add Mapping");
                    builder.CloseElement();
                }
                break;

            case MappingMode.Template:
                builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
                builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Template"); builder.CloseElement();
                builder.OpenElement(seq++, "textarea"); builder.AddAttribute(seq++, "readonly", ReadOnly);
                builder.AddAttribute(seq++, "rows", "6"); builder.AddAttribute(seq++, "placeholder", "Use {{field}} placeholders");
                // A null value from the change event stores a null Template.
                builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateConnectionMapping(mapping with { Template = e.Value?.ToString() })));
                // As the value, not as text content: an edited textarea ignores later text content,
                // so an inserted {{field}} would not show.
                builder.AddAttribute(seq++, "value", mapping.Template ?? "");
                builder.CloseElement(); builder.CloseElement();

                // Each discovered field gets a button that inserts its placeholder into the
                // template.
                if (_discoveredSchema is not null)
                {
                    builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-field-insert-row");
                    foreach (var f in _discoveredSchema.Fields)
                    {
                        // The name is copied into a local so each button's closure inserts its own
                        // field.
                        string fieldName = f.Name;
                        builder.OpenElement(seq++, "button"); builder.AddAttribute(seq++, "class", "evnobex-df-btn evnobex-df-btn-sm evnobex-df-btn-field");
                        builder.AddAttribute(seq++, "onclick", EventCallback.Factory.Create(this, () =>
                        {
                            // The placeholder is always appended at the end, not at the cursor:
                            // Template "Hi " plus field Name gives "Hi {{Name}}". A null Template
                            // concatenates as empty, giving just "{{Name}}".
                            string newTemplate = mapping.Template + "{{" + fieldName + "}}";
                            UpdateConnectionMapping(mapping with { Template = newTemplate });
                        }));
                        builder.AddContent(seq++, "{{" + fieldName + "}}");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                break;

            case MappingMode.FormatExport:
                builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
                builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Export Format"); builder.CloseElement();
                builder.OpenElement(seq++, "select"); builder.AddAttribute(seq++, "disabled", ReadOnly);
                // Format is nullable; when it is unset, GetValueOrDefault selects the enum's
                // default member for display, while the stored value stays null until the user
                // changes it.
                builder.AddAttribute(seq++, "value", mapping.Format.GetValueOrDefault().ToString());
                builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    if (Enum.TryParse<DataExportFormat>(e.Value?.ToString(), out var f))
                        UpdateConnectionMapping(mapping with { Format = f });
                }));
                foreach (var f in Enum.GetValues<DataExportFormat>())
                {
                    builder.OpenElement(seq++, "option"); builder.AddAttribute(seq++, "value", f.ToString());
                    // Only the label is upper-cased; the option value keeps the enum name so
                    // TryParse above still matches it.
                    builder.AddContent(seq++, f.ToString().ToUpper());
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                break;

            case MappingMode.Attachment:
                builder.OpenElement(seq++, "div"); builder.AddAttribute(seq++, "class", "evnobex-df-prop-group");
                builder.OpenElement(seq++, "label"); builder.AddContent(seq++, "Filename"); builder.CloseElement();
                builder.OpenElement(seq++, "input"); builder.AddAttribute(seq++, "type", "text");
                // An empty or null filename leaves the field blank, so the "Auto" placeholder
                // shows.
                builder.AddAttribute(seq++, "value", mapping.AttachmentFilename ?? "");
                builder.AddAttribute(seq++, "placeholder", "Auto (use item name)");
                builder.AddAttribute(seq++, "readonly", ReadOnly);
                builder.AddAttribute(seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => UpdateConnectionMapping(mapping with { AttachmentFilename = e.Value?.ToString() })));
                builder.CloseElement(); builder.CloseElement();
                break;
        }

        // Closes the body div opened after the header.
        builder.CloseElement();
    };

    /// <summary>
    /// Swaps the selected connection in the flow's list for a copy that carries the new mapping. If
    /// the connection is no longer in the flow, or the panel is read-only, the edit is dropped.
    /// </summary>
    private void UpdateConnectionMapping(ConnectionMappingConfig newMapping)
    {
        if (_selectedConnection is null || _activeFlow is null || ReadOnly) return;
        var idx = _activeFlow.Connections.FindIndex(c => c.Id == _selectedConnection.Id);
        if (idx < 0) return;
        _activeFlow.Connections[idx] = _activeFlow.Connections[idx] with { Mapping = newMapping };
        // Connections are replaced, not mutated, so the selection must be repointed; otherwise the
        // next render would read the old mapping.
        _selectedConnection = _activeFlow.Connections[idx];
        MarkUnsaved();
    }

    // ── Confirm Dialog ──

    private async Task ConfirmDialogYes()
    {
        // A call with no open dialog does nothing.
        if (_confirmDialog is not null)
        {
            // The callback is taken and the dialog cleared before awaiting it. The dialog closes
            // right away, and any new dialog the callback opens is not wiped afterwards.
            var onConfirm = _confirmDialog.OnConfirm;
            _confirmDialog = null;
            await onConfirm();
        }
    }

    private void StartRenamingFlow(DataFlowDefinition flow)
    {
        // Seeds the input with the current name and opens inline rename mode; CommitFlowRename
        // finds the flow again by this target's Id.
        _renamingFlowTarget = flow;
        _renameValue = flow.Name;
        _isRenamingFlow = true;
    }

    private void CommitFlowRename()
    {
        // An empty or whitespace-only name is not applied, yet the rename state is still cleared
        // below, so it acts like a cancel. Names are trimmed: "  Sales  " becomes "Sales".
        if (_renamingFlowTarget is not null && !string.IsNullOrWhiteSpace(_renameValue))
        {
            var idx = _flows.FindIndex(f => f.Id == _renamingFlowTarget.Id);
            if (idx >= 0)
            {
                _flows[idx] = _flows[idx] with { Name = _renameValue.Trim() };
                // Flows are replaced by copies, so the active flow must be repointed if it was the
                // one renamed.
                if (_activeFlow?.Id == _renamingFlowTarget.Id) _activeFlow = _flows[idx];
                MarkUnsaved();
            }
        }
        // Both the inline and the dialog rename flags are reset, whichever one started the rename.
        _isRenamingFlow = false;
        _isRenamingFlowDialog = false;
        _renamingFlowTarget = null;
    }

    private void CancelFlowRename() { _isRenamingFlow = false; _isRenamingFlowDialog = false; _renamingFlowTarget = null; }

    /// <summary>
    /// Enter commits and Escape cancels; every other key is ignored.
    /// </summary>
    private void OnRenameKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") CommitFlowRename();
        else if (e.Key == "Escape") CancelFlowRename();
    }

    /// <summary>
    /// Same key handling as the inline rename, used by the dialog form.
    /// </summary>
    private void OnRenameDialogKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") CommitFlowRename();
        else if (e.Key == "Escape") CancelFlowRename();
    }

    // ── Step Properties Panel ──

    private void UpdateStepName(string name)
    {
        // Missing selection or flow means no change; a step id not found in the flow is ignored.
        if (_selectedStep is null || _activeFlow is null) return;
        var idx = _activeFlow.Steps.FindIndex(s => s.Id == _selectedStep.Id);
        if (idx >= 0)
        {
            _activeFlow.Steps[idx] = _activeFlow.Steps[idx] with { Name = name };
            // The step was replaced by a copy, so the selection is repointed to keep the panel
            // showing the new name.
            _selectedStep = _activeFlow.Steps[idx];
            MarkUnsaved();
        }
    }

    private async Task UpdateStepEnabled(bool enabled)
    {
        if (_selectedStep is null || _activeFlow is null) return;
        var idx = _activeFlow.Steps.FindIndex(s => s.Id == _selectedStep.Id);
        if (idx >= 0)
        {
            _activeFlow.Steps[idx] = _activeFlow.Steps[idx] with { IsEnabled = enabled };
            _selectedStep = _activeFlow.Steps[idx];
            // Unlike a name change, enabling or disabling a step is also pushed to the canvas.
            MarkUnsaved(); await PushFlowToCanvas(_activeFlow);
        }
    }

    private async Task TogglePort(string portId, bool enabled)
    {
        if (_selectedStep is null || _activeFlow is null) return;
        var stepIdx = _activeFlow.Steps.FindIndex(s => s.Id == _selectedStep.Id);
        if (stepIdx < 0) return;
        // An unknown step or port id ends the call without marking anything unsaved.
        var portIdx = _activeFlow.Steps[stepIdx].Ports.FindIndex(p => p.Id == portId);
        if (portIdx < 0) return;
        // Only the port entry is replaced; the change is written into the step's existing Ports
        // list rather than into a new step record.
        _activeFlow.Steps[stepIdx].Ports[portIdx] = _activeFlow.Steps[stepIdx].Ports[portIdx] with { IsEnabled = enabled };
        _selectedStep = _activeFlow.Steps[stepIdx];
        MarkUnsaved(); await PushFlowToCanvas(_activeFlow);
    }

    private void AddFilter()
    {
        if (_selectedStep is null || _activeFlow is null) return;
        var idx = _activeFlow.Steps.FindIndex(s => s.Id == _selectedStep.Id);
        // Adds a default filter straight into the step's Filters list and repoints the selection
        // to that step.
        if (idx >= 0) { _activeFlow.Steps[idx].Filters.Add(new DataFlowFilter()); _selectedStep = _activeFlow.Steps[idx]; MarkUnsaved(); }
    }

    private void UpdateFilterType(string filterId, FilterType type)
    {
        if (_selectedStep is null) return;
        // Filters are looked up by Id in the selected step's list; an unknown id changes nothing
        // and does not mark the flow unsaved.
        var idx = _selectedStep.Filters.FindIndex(f => f.Id == filterId);
        if (idx >= 0) { _selectedStep.Filters[idx] = _selectedStep.Filters[idx] with { Type = type }; MarkUnsaved(); }
    }

    private void UpdateFilterPattern(string filterId, string pattern)
    {
        if (_selectedStep is null) return;
        // Same lookup as the type update, replacing only the pattern on the filter copy.
        var idx = _selectedStep.Filters.FindIndex(f => f.Id == filterId);
        if (idx >= 0) { _selectedStep.Filters[idx] = _selectedStep.Filters[idx] with { Pattern = pattern }; MarkUnsaved(); }
    }

    private void UpdateFilterExclude(string filterId, bool isExclude)
    {
        if (_selectedStep is null) return;
        // Same lookup again, flipping only the exclude flag.
        var idx = _selectedStep.Filters.FindIndex(f => f.Id == filterId);
        if (idx >= 0) { _selectedStep.Filters[idx] = _selectedStep.Filters[idx] with { IsExclude = isExclude }; MarkUnsaved(); }
    }

    private void UpdateConnectorConfig(ConnectorConfig newConfig)
    {
        // Blocked in read-only mode, like the other connector edits below.
        if (_selectedStep is null || _activeFlow is null || ReadOnly) return;
        var stepIdx = _activeFlow.Steps.FindIndex(s => s.Id == _selectedStep.Id);
        if (stepIdx < 0) return;
        var step = _activeFlow.Steps[stepIdx];
        // The port is found by the config's own Id, not the port's Id, so the incoming config must
        // keep the Id of the one it replaces.
        var portIdx = step.Ports.FindIndex(p => p.Config?.Id == newConfig.Id);
        // When no port carries a config with that Id, nothing is replaced, but the selection is
        // still refreshed and the flow still marked unsaved.
        if (portIdx >= 0) { step.Ports[portIdx] = step.Ports[portIdx] with { Config = newConfig }; _activeFlow.Steps[stepIdx] = step; }
        _selectedStep = _activeFlow.Steps[stepIdx];
        MarkUnsaved();
    }

    private void SetPortConnectorType(string portId, ConnectorType connType)
    {
        if (_selectedStep is null || _activeFlow is null || ReadOnly) return;
        var stepIdx = _activeFlow.Steps.FindIndex(s => s.Id == _selectedStep.Id);
        if (stepIdx < 0) return;
        var step = _activeFlow.Steps[stepIdx];
        var portIdx = step.Ports.FindIndex(p => p.Id == portId); if (portIdx < 0) return;
        // Picking the type the port already has keeps its current settings; any other type
        // replaces them with defaults.
        if (step.Ports[portIdx].Config?.Type == connType) return;
        // Out ports are treated as sources when the default connector is created; all other
        // directions are not.
        var isSource = step.Ports[portIdx].Direction == PortDirection.Out;
        var defaultConfig = CreateDefaultConnector(connType, isSource);
        // The previous config is discarded entirely, so switching type and back loses earlier
        // settings.
        step.Ports[portIdx] = step.Ports[portIdx] with { Config = defaultConfig };
        _activeFlow.Steps[stepIdx] = step;
        _selectedStep = _activeFlow.Steps[stepIdx];
        MarkUnsaved();
    }

    private void ClearPortConfig(string portId)
    {
        if (_selectedStep is null || _activeFlow is null || ReadOnly) return;
        var stepIdx = _activeFlow.Steps.FindIndex(s => s.Id == _selectedStep.Id);
        if (stepIdx < 0) return;
        var step = _activeFlow.Steps[stepIdx];
        var portIdx = step.Ports.FindIndex(p => p.Id == portId); if (portIdx < 0) return;
        // Removes the connector config from the port while keeping the port itself.
        step.Ports[portIdx] = step.Ports[portIdx] with { Config = null };
        _activeFlow.Steps[stepIdx] = step;
        _selectedStep = _activeFlow.Steps[stepIdx];
        MarkUnsaved();
    }
}
