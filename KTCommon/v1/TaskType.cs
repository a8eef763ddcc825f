/*
 * Task kinds and statuses, carried by member name in the server's JSON, so renaming a member
 * breaks the matching.
 */
namespace KTCommon.v1
{
    public enum TaskType
    {
        stt_Storing,
        stt_ReserveAllocation
    }

    public enum TaskStatus
    {
        stsDontExists,
        stsQueued,
        stsPending,
        stsReassign,
        stsInProgress,
        stsOnCollect,
        stsCompleted,
        stsClosed
    }
}
