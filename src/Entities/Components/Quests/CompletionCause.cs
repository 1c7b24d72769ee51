/*
 * Reasons a quest can finish, from failure to meeting its success condition.
 */
namespace Medieval.Entities.Components.Quests
{
    public enum CompletionCause
    {
        Failed,
        ForcedCompletion,
        SuccessConditionMet,
        LastStepCompleted,
        Abandoned,
    }
}
