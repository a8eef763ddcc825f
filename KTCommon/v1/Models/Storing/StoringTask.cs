/*
 * A task as the Storing route hands it out: its ID, Number, AccountName, TaskType and TaskStatus.
 */
namespace KTCommon.v1.Models.Storing
{
    public class StoringTask
    {
        public string ID { get; set; }

        public string Number { get; set; }

        public string AccountName { get; set; }

        public TaskType Type { get; set; }

        public TaskStatus Status { get; set; }
    }
}
