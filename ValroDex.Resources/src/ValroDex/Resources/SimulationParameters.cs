namespace ValroDex.Resources
{
	/// <summary>
	/// Represents configuration parameters for simulations.
	/// </summary>
	public class SimulationParameters
	{
		/// <summary>
		/// Simulation parameter that indicates whether to view the correct answer, if the simulation supports that concept.
		/// </summary>
		public const string ViewCorrect = "Simulation.ViewCorrect";

		#region Constructors

		/// <summary>
		/// The private constructor stops instances being created, since the class only holds
		/// constants.
		/// </summary>
		private SimulationParameters()
		{
		}

		#endregion
	}
}
