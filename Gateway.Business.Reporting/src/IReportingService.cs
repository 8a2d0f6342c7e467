/*
 * Contract for handing one agent's key/value report to reporters; disposable.
 */
namespace Gateway.Business.Reporting
{
	using System;
	using System.Collections.Generic;

	public interface IReportingService : IDisposable
	{
		void Report(string agentName, IDictionary<string, string> info);
	}
}
