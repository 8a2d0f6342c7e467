/*
 * Fans each report out to every reporter plugin the plugin repository resolves, with one
 * SafeAsyncReportSender per plugin. The constructor creates and starts senders for the plugins
 * present at that time. Report creates any missing sender on demand and posts a new ReportingInfo
 * to each sender. A sender delivers by calling Send, which initializes the plugin on first use
 * with a shared logger factory and configuration adapter, then reports, logging and rethrowing any
 * failure. Dispose marks the service disposed, stops every stored sender and empties the map.
 */
namespace Gateway.Business.Reporting
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;

	using Gateway.Plugin.Configuration;
	using Gateway.Plugin.Common.HostViews;
	using Gateway.Plugin.Common.ViewAdapters;
	using Gateway.Reporting.HostViews;

	using ProjectBase.Configuration;
	using ProjectBase.Logging;
	using ProjectBase.Notification;
	using ProjectBase.Tools.Logging.Wrapper;

	public class ReportingService : IReportingService, IDisposable
	{
		#region Static fields
		private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(ReportingService));
		#endregion

		#region Singleton
		#region Fields
		private readonly IPluginRepository _pluginRepository;
		private readonly INotificationService _notificationService;

		private readonly ILoggerFactoryView _loggerFactoryView;
		private readonly DictionaryAdapter _reporterConfiguration;

		private bool _isDisposed;
		#endregion

		#region Constructor
		public ReportingService(IPluginRepository pluginRepository, INotificationService notificationService)
		{
			_pluginRepository = pluginRepository;
			_notificationService = notificationService;

			// Must exist before SetupReporters runs below; keyed by reporter, so a reporter that
			// is already stored reuses its sender.
			_safeAsyncReportSenders = new ConcurrentDictionary<IReporterView, SafeAsyncReportSender>();

			_loggerFactoryView = new LoggerFactoryAdapter(LoggerHelper.LoggerFactory);
			// This single configuration adapter is passed to every plugin's Initialize.
			_reporterConfiguration = new DictionaryAdapter(new Dictionary());

			// Only a warning: with no plugins, construction succeeds and Report posts nothing.
			if (!_pluginRepository.ResolveAll<IReporterView>().Any())
			{
				Logger.LogWarnFormat(
					"No reporting plugin has been found. Reporting plugins should be located in plugin directory (see config file).");
			}

			SetupReporters();
		}
		#endregion
		#endregion

		#region IReportingService implementation
		public void Report(string agentName, IDictionary<string, string> info)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(ToString());
			}

			foreach (IReporterView reporter in _pluginRepository.ResolveAll<IReporterView>())
			{
				SafeAsyncReportSender reportSender;
				// Covers reporters resolved after construction; a sender that loses the TryAdd race
				// is stopped and the stored one posts this report.
				if (!_safeAsyncReportSenders.TryGetValue(reporter, out reportSender))
				{
					reportSender = CreateSender(reporter);
					if (!_safeAsyncReportSenders.TryAdd(reporter, reportSender))
					{
						reportSender.Stop();
						reportSender = _safeAsyncReportSenders[reporter];
					}
				}
				// Each reporter gets its own ReportingInfo instance.
				reportSender.Post(new ReportingInfo {AgentName = agentName, Info = new Dictionary(info)});
			}
		}
		#endregion

		#region IDisposable implementation
		public void Dispose()
		{
			// Set first, so queue failures while the senders stop are skipped; Report throws once
			// this is true.
			_isDisposed = true;
			foreach (KeyValuePair<IReporterView, SafeAsyncReportSender> entry in _safeAsyncReportSenders)
			{
				entry.Value.Stop();
			}
			
			// Runs after every stored sender is stopped, so the map is left empty once disposal
			// ends.
			_safeAsyncReportSenders.Clear();
		}
		#endregion

		#region Helper methods
		private void SetupReporters()
		{
			foreach (IReporterView reporter in _pluginRepository.ResolveAll<IReporterView>())
			{
				// A reporter already in the map keeps its first sender.
				_safeAsyncReportSenders.TryAdd(reporter, CreateSender(reporter));
			}
		}

		private SafeAsyncReportSender CreateSender(IReporterView plugin)
		{
			// The lambda captures this plugin, so each sender delivers only to its own reporter.
			SafeAsyncReportSender reportSender = new SafeAsyncReportSender(_notificationService, info => Send(info, plugin), plugin.Name);
			reportSender.CRUDOperationNotificationFailed +=
				(sender, args) =>
					{
						Logger.LogErrorFormat(
							"ReportingService failed to add/delete/update element in notification queue for reporter '{0}':{1}{2}", 
							plugin.Name, 
							Environment.NewLine, 
							args.Exception.Message);

						// Before Dispose, queue failures are only logged; once _isDisposed is
						// true, they are also marked Skip.
						if (_isDisposed)
						{
							args.Skip = true;
						}
					};
			reportSender.Start();

			return reportSender;
		}

		private void Send(ReportingInfo info, IReporterView plugin)
		{
			try
			{
				// Initialization is deferred to the first delivery, so a plugin's setup error
				// surfaces in its sender rather than in the constructor.
				if (!plugin.IsInitialized)
				{
					plugin.Initialize(_loggerFactoryView, _reporterConfiguration);
				}
			}
			catch (Exception ex)
			{
				Logger.LogErrorFormat(
					"Failed to initialize reporter '{0}':{1}{2} ",
					plugin.Name,
					Environment.NewLine,
					ex);
				// Rethrown so the sender sees the failure; the report is not passed to the plugin.
				throw;
			}

			try
			{
				plugin.Report(info.AgentName, new DictionaryAdapter(info.Info));
			}
			catch (Exception ex)
			{
				Logger.LogErrorFormat(
					"Failed to report notification to reporter '{0}':{1}{2} ",
					plugin.Name,
					Environment.NewLine,
					ex);
				// Rethrown after logging so the failure also reaches the sender.
				throw;
			}
		}
		#endregion

		#region Fields
		private readonly ConcurrentDictionary<IReporterView, SafeAsyncReportSender> _safeAsyncReportSenders;
		#endregion
	}

	/// <summary>
	/// Bridges NotificationSender to a delegate, so ReportingService decides how each notification
	/// is delivered.
	/// </summary>
	internal class SafeAsyncReportSender : NotificationSender<ReportingInfo, INotificationService>
	{
		private readonly Action<ReportingInfo> _send;

		public SafeAsyncReportSender(INotificationService service, Action<ReportingInfo> send, string name)
			: base(service, name)
		{
			_send = send;
		}

		protected override void SendNotification(ReportingInfo notification)
		{
			_send.Invoke(notification);
		}
	}
}
