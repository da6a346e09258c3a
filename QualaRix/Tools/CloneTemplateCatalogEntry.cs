namespace Evnobex.Components.Tools;

/// <summary>A template as the Clone-with-AI analysis prompt describes it to the model.</summary>
public sealed record CloneTemplateCatalogEntry(string Id, string Name, string Description, List<string> SectionTypes);
