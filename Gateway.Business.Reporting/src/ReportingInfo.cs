namespace Gateway.Business.Reporting
{
	using System;

	using ProjectBase.Configuration;

	/// <summary>
	/// Marked serializable so a queued report can be persisted or copied by the notification queue
	/// as plain data.
	/// </summary>
	[Serializable]
	public class ReportingInfo
	{
		/// <summary>
		/// Gets or sets the name of the agent.
		/// </summary>
		/// <value>The name of the agent.</value>
		public string AgentName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the info.
		/// </summary>
		/// <value>The info.</value>
		public Dictionary Info
		{
			get;
			set;
		}
	}
}
