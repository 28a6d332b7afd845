namespace Util
{
	/// <summary>
	/// Source of data for a task, together with its sender.
	/// </summary>
	public interface ITaskDataSource
	{
		/// <summary>
		/// Both members are plain objects, and consumers cast them to what the task expects.
		/// </summary>
		object TaskData
		{
			get;
		}

		object Sender
		{
			get;
		}
	}
}
