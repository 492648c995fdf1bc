/*
 * Records experiment activity through a chain of logs. Each public call acts on this log when it
 * is running, then passes the same call to the next log, so one call reaches every log in the
 * chain. Start and Resume turn on every log in the chain and then record every instrument. Stop
 * turns them off and clears the static checkpoint table, which maps an instrument handle to its
 * program's last state checkpoint and is shared by every log instance. Program logging is
 * suspended while an instrument's data is fetched, so the fetch cannot trigger logging of its own.
 */
using System;

namespace DRADEREX.Model3500.UI {
	/// <summary>
	/// Serves the purpose of logging operations to some arbitrary 
	/// persistent store (e.g. database). <c>ExperimentLog</c> does
	/// not modify the model 3500 state in any way.
	/// </summary>
	public abstract class ExperimentLog : IDisposable {
		// Some format-neutral convenient static collections
		private static System.Collections.Hashtable checkpoints = new System.Collections.Hashtable();

		// Used to chain several logs together (or null if not chaining any)
		private ExperimentLog _next = null;

		// Indicates whether this log was been activated or not
		private bool _started = false;
		// Indicates whether this log has been paused or not
		private bool _paused = false;

		// Indicates whether logging of program should be suspended (to avoid recursive calling of LogProgram when fetching program info)
		private bool _suspendLoggingPrograms = false;

		public ExperimentLog(ExperimentLog next) {
			_next = next;
		}
		/// <summary>
		/// Runs Dispose(false), so on this path a derived class should release only its own
		/// unmanaged resources.
		/// </summary>
		~ExperimentLog() {
			Dispose(false);
		}

		/// <summary>
		/// IDisposable implementation that allows ExperimentLog
		/// class and its descendants to be used within using()
		/// statements.
		/// </summary>
		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// Derivative classes should implement this.
		/// </summary>
		protected abstract void Dispose(bool disposing);

		/// <summary>
		/// Whether the log was previously started
		/// </summary>
		public bool IsStarted { get { return _started; } }

		/// <summary>
		/// Whether the log was started but is currently paused
		/// </summary>
		public bool IsPaused { get { return _started && _paused; } }

		/// <summary>
		/// Whether the log was started and is currently running (i.e,. not paused)
		/// </summary>
		public bool IsRunning { get { return _started && !_paused; } }

		/// <summary>
		/// Starts the log
		/// </summary>
		public void Start(DateTime ts) {
			// The whole chain is started before instruments are logged, so each instrument entry
			// forwarded from this log finds every later log already running.
			StartInternal(ts);
			LogAllInstruments();
		}
		private void StartInternal(DateTime ts) {
			// A log that is already started writes no second "Logging started." message, but the
			// call still moves down the chain.
			if (!IsStarted) {
				_started = true;
				_paused = false;
				LogMessageInternal(ts, "Logging started.");
			}
			if (_next != null) {
				_next.StartInternal(ts);
			}
		}

		/// <summary>
		/// Stops the log
		/// </summary>
		public void Stop(DateTime ts) {
			StopInternal(ts);
			// After this, the first program logged for any instrument finds no earlier checkpoint
			// and is passed null.
			checkpoints.Clear();
		}
		private void StopInternal(DateTime ts) {
			if (IsStarted) {
				LogMessageInternal(ts, "Logging stopped.");
				_started = false;
			}
			if (_next != null) {
				_next.StopInternal(ts);
			}
		}

		/// <summary>
		/// Pauses the log
		/// </summary>
		public void Pause(DateTime ts) {
			if (IsRunning) {
				LogMessageInternal(ts, "Logging paused.");
				_paused = true;
			}
			if (_next != null) {
				_next.Pause(ts);
			}
		}

		/// <summary>
		/// Resumes the log
		/// </summary>
		public void Resume(DateTime ts) {
			ResumeInternal(ts);
			LogAllInstruments();
		}
		private void ResumeInternal(DateTime ts) {
			// For a log that was never started, StartInternal turns on this log and the rest of the
			// chain; Resume then logs all instruments once. IsRunning is then true, so no
			// "Logging resumed." message is written.
			if (!IsStarted) {
				StartInternal(ts);
			}
			if (!IsRunning) {
				_paused = false;
				LogMessageInternal(ts, "Logging resumed.");
			}
			if (_next != null) {
				_next.ResumeInternal(ts);
			}
		}

		/// <summary>
		/// Ensures that any outstanding data is written out to store first,
		/// then shutdown logs
		/// </summary>
		public virtual void Close() {
			// Only a running log is stopped here, so a paused log stays started.
			if (IsRunning) {
				Stop(DateTime.Now);
			}
		}

		/// <summary>
		/// Logs message
		/// </summary>
		public void LogMessage(DateTime ts, string msg) {
			// A null message throws before any log in the chain is touched. A paused or stopped
			// log still passes the message on.
			if (msg == null ) throw new ArgumentNullException();
			if (IsRunning) {
				LogMessageInternal(ts, msg);
			}
			if (_next != null) {
				_next.LogMessage(ts, msg);
			}
		}
		protected abstract void LogMessageInternal(DateTime ts, string msg);

		/// <summary>
		/// Logs program
		/// </summary>
		public void LogProgram(Program program) {
			if (!_suspendLoggingPrograms) {
				// The Hashtable indexer gives null for a handle that has no stored checkpoint.
				object checkpoint = checkpoints[program.Instrument.Handle];
				LogProgram(program, checkpoint);
			}
		}
        /// <summary>
        /// This version of LogProgram takes a checkpoint as a parameter
        /// just in case you wish to use caching.
        /// </summary>
		protected void LogProgram(Program program, object checkpoint) {
			LogProgram(DateTime.Now, program, checkpoint);
			// The program's current checkpoint is stored whether or not any log wrote it, and the
			// next LogProgram call for the same instrument receives it.
			checkpoints[program.Instrument.Handle] = program.GetStateCheckpoint();
		}
		protected void LogProgram(DateTime ts, Program program, object checkpoint) {
			if (!_suspendLoggingPrograms) {
				if (program == null) {
					throw new ArgumentNullException();
				}
				if (IsRunning) {
					LogProgramInternal(ts, program, checkpoint);
				}
				if (_next != null) {
					_next.LogProgram(ts, program, checkpoint);
				}
			}
		}
		protected abstract void LogProgramInternal(DateTime ts, Program prog, object checkpoint);

		/// <summary>
		/// Logs instrument
		/// </summary>
		public void LogInstrument(Instrument instr) {
			LogInstrument(DateTime.Now, instr);
			// Dropping the stored checkpoint means the next program logged for this instrument is
			// passed null.
			checkpoints.Remove(instr.Handle);
		}
		protected void LogInstrument(DateTime ts, Instrument instr) {
			if (!_suspendLoggingPrograms) {
				if (instr == null) {
					throw new ArgumentNullException();
				}
				if (IsRunning) {
					LogInstrumentInternal(ts, instr);
				}
				if (_next != null) {
					_next.LogInstrument(ts, instr);
				}
			}
		}
		protected abstract void LogInstrumentInternal(DateTime ts, Instrument instr);

		/// <summary>
		/// Logs model 3500 error
		/// </summary>
		public void LogError(DateTime ts, string msg, Exception ex) {
			if (msg == null) {
				msg = string.Empty;
			}
			// Errors are written even when the log is paused or stopped. A failure while writing
			// is swallowed, so the error still reaches the next log.
			try {
				LogErrorInternal(ts, msg, ex);
			} catch {}
			if (_next != null) {
				_next.LogError(ts, msg, ex);
			}
		}
		protected abstract void LogErrorInternal(DateTime ts, string msg, Exception ex);

		/// <summary>
		/// Examines all instruments and logs those
		/// that are remote control enabled.
		/// </summary>
		public void LogAllInstruments() {
			foreach (Instrument instr in Data.Instruments) {
				if (instr.IsRemoteControl) {
					// Suspend normal program logging during EnsureData() call
					_suspendLoggingPrograms = true;
					try {
						instr.ActiveProgram.EnsureData();
					} finally {
						// Resetting the flag in finally keeps program logging from staying
						// switched off if EnsureData throws.
						_suspendLoggingPrograms = false;
					}
					// Log program explicitely (because we didn't do it during EnsureData())
					DateTime dataTS = DateTime.Now;
					try {
						// A null checkpoint is passed, so the program is logged without an earlier
						// state. Its checkpoint is then refreshed. The error keeps the time taken
						// before the attempt.
						LogProgram(instr.ActiveProgram, null);
					} catch (Exception ex) {
						LogError(dataTS, "Unable to retrieve settings for instrument '" + instr.ToString() + "'", ex);
					}
				} else {
					// Log instrument name and handle
					LogInstrument(DateTime.Now, instr);
				}
			}
		}

	}
}
