namespace NorsaVex.Compass.Setup.DataModel.SetupRules {
	using System;
	using System.Collections;
	using log4net;

	/// <summary>
	/// Static scheduler that serializes rule runs: a rule scheduled while another runs is queued
	/// and runs after it, never nested inside it.
	/// </summary>
	public class CLBusinessRuleScheduler
	{
		protected static ILog  log = LogManager.GetLogger("BusinessRules");

		private static bool _IsExecuting;
		private static bool IsInitialized = false;

		private static ArrayList _BusinessRuleQueue = new ArrayList();

		private CLBusinessRuleScheduler()
		{
			Initialize();
		}

		public static void Initialize()
		{
			// can initialize only once!
			if (IsInitialized == true) {
				return;
			}
			IsInitialized = true;
		}	
 		
		public static void Schedule(object rule, Object sender, EventArgs args)
		{
			// record business rule for later propagation
			_BusinessRuleQueue.Add(new QueueItem(rule, sender, args));

			// if we are already
			if (_IsExecuting == true) {
				// then just record it, don't call them again!
				return;
			}

			// otherwise call the business rules
			_IsExecuting = true;
			// The queue is drained in FIFO order; rules scheduled by a running rule are appended
			// and picked up by this same loop.
			try {
			while (_BusinessRuleQueue.Count > 0)  {
				QueueItem qi = _BusinessRuleQueue[0] as QueueItem;
				// The item is removed before it runs, so a rule that schedules itself again is
				// queued once more rather than lost.
				_BusinessRuleQueue.RemoveAt(0);
				(qi.Rule as XLBusinessRule).ExecuteRule(qi.Sender, qi.Args);
			}
			} finally {
			// If a rule throws, the flag is still reset here, so later calls drain the queue
			// again.
			_IsExecuting = false;
			}
		}

		private class QueueItem {
			public object Rule;
			public object Sender;
			public EventArgs Args;
			
			public QueueItem(object rule, object sender, EventArgs args)  {
				Rule = rule;
				Sender = sender;
				Args = args;
			}
		}
	}
}
