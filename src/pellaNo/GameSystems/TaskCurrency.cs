namespace pellaNo.GameSystems
{
	/// <summary>
	/// An amount of a named currency ("cash", "gems", "energy"...): a cost or a reward of a task
	/// option, chat option or popup.
	/// </summary>
	public class TaskCurrency
	{
		public TaskCurrency(string name, int amount)
		{
			Name = name;
			Amount = amount;
		}

		public string Name { get; private set; }

		public int Amount { get; private set; }
	}
}
