/*
 * Tracks pauses with a two-state machine. Event 1900 moves None to Pause, and any of the listed
 * pause events moves Pause back to None. On that return edge, the time between the current event
 * and the previous event is added to the running summary. Durations accumulate across pauses in
 * the one PauseSummary instance.
 */
namespace Dorsavan.DataManager {
    using System;
	using System.Globalization;
	using Dorsavan.AppEvents;
    using Dorsavan.AppLog;
	
	public class PauseFSM : FiniteStateMachine {		
		private enum States {
			None,
			Pause
		}

		public PauseSummary PauseSummary;

		public  PauseFSM() {
			PauseSummary = new PauseSummary();
			_prevAppEvent = null;
			makeTransitionList();
		}
		private void makeTransitionList() {
			Int32[] notRelatedEvents = { 1900 };
			_transitionList.Add(item: new Transition((int)States.None, (int)States.Pause, events: notRelatedEvents, delegates: null, transitionDelegate: null));
			
			Int32[] pauseEvents = { 1000, 1001, 1002, 1003, 1005, 1902 };
			_transitionList.Add(item: new Transition((int)States.Pause, (int)States.None, events: pauseEvents, delegates: null, transitionDelegate: OnTransitionCountPause));
		}
		public void OnTransitionCountPause(Transition transition, AppEvent appEvent) {
			// Only a return to None counts a pause; any other destination leaves the summary
			// unchanged.
			if (transition.DestinationState == (int)States.None) {
				var timeBeforeEnd = "";
				var timeAfterStart = "";
				Int64 durationPause = 0;

				try {
					timeBeforeEnd = appEvent.PropertyCollection.Find(match: d => d.Name == "Time").Value;
					var timeBefore = DateTime.Parse(s: timeBeforeEnd, provider: CultureInfo.InvariantCulture);
					timeAfterStart = _prevAppEvent.PropertyCollection.Find(match: d => d.Name == "Time").Value;
					var timeAfter = DateTime.Parse(s: timeAfterStart, provider: CultureInfo.InvariantCulture);
					// The time difference is rounded to whole seconds, so a start at 10:00:00 and
					// an end at 10:00:41.6 adds 42.
					durationPause = (long)Math.Round(a: (timeBefore - timeAfter).TotalSeconds);
				} catch (Exception e) {
					AppLogClient.QuickSendException(ex: e);
				}
				PauseSummary.Duration += (Int32)durationPause;
			}
		}
	}
}
