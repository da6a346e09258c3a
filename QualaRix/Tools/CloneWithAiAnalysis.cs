using System.Collections.Generic;

namespace Evnobex.Components.Tools;

/// <summary>
/// Output of the Phase 1 analyze LLM call. Holds the suggested template id,
/// the model's rationale, and 0..3 short clarifying questions (each with 2-4
/// curated options). Empty <see cref="ClarifyingQuestions"/> signals "no
/// questions — proceed straight to generation".
/// </summary>
public sealed record CloneWithAiAnalysis(
    string SuggestedTemplateId,
    string Rationale,
    IReadOnlyList<ClarifyingQuestion> ClarifyingQuestions);

/// <summary>
/// A single Phase 1 clarifying question. Always carries <see cref="Options"/>
/// (2-4 choices, no "Other" escape hatch) so the user's answer is
/// deterministic and the Phase 2 generation step never has to handle free text.
/// </summary>
public sealed record ClarifyingQuestion(
    string Id,
    string Text,
    IReadOnlyList<ClarifyingAnswerOption> Options);
