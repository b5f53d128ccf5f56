/*
 * A background thread wakes once a second to ask a shared watchdog whether the frame loop has
 * stalled, while every processed frame beats that watchdog. When a check says a stall began, the
 * report it returns is kept; when a stall ends, that report is handed back with the stalled time.
 * Checks from the thread and from shutdown share one lock, and shutdown stops the thread before
 * disposing its wait handle.
 */
using System.Diagnostics;

using System.Threading;

using Godot;

using GarvoRix.Core.Diagnostics;

using GarvoRix.Scripts.App;



namespace GarvoRix.App



{

    /// <summary>
    /// Puts a freeze catcher in the running game: a background thread that the
    /// game's own cycle feeds, reporting when the cycle stays still and noting
    /// when it moves again.
    /// 
    /// It stays silent while a debugger is attached, because breaks stop the
    /// cycle on purpose. Leaving the tree stops the thread.
    /// </summary>
    public partial class HangMonitor : Node



    {

        private const int CheckMilliseconds = 1000;



        private readonly HangWatchdog _watchdog = new(Now(), HangWatchdog.DefaultLimitSeconds, HangWatchdog.DefaultSuspendGapSeconds);

        private readonly object _checkGate = new();

        private readonly ManualResetEventSlim _stop = new();

        private string? _report;

        private Thread? _thread;



        /// <inheritdoc />

        public override void _Ready()



        {

            // Processing always, even while the tree is paused, keeps the beats coming, so a
            // paused game is not reported as a freeze.
            ProcessMode = ProcessModeEnum.Always;

            _thread = new Thread(Watch)

            {

                IsBackground = true,

                Name = "GarvoRix hang watchdog",

            };

            _thread.Start();

        }



        /// <inheritdoc />

        public override void _Process(double delta) => _watchdog.Beat(Now());



        /// <inheritdoc />

        public override void _ExitTree()



        {

            // Setting the stop event first makes the loop end at its next wait; the fresh beat and
            // one last check let a report still held be finished if the watchdog now signals an
            // end.
            _stop.Set();

            _watchdog.Beat(Now());

            CheckOnce();

            // Joining before disposal keeps the thread from waiting on an already disposed event.
            _thread?.Join();

            _thread = null;

            _stop.Dispose();

        }



        private static double Now() => Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;



        private void Watch()



        {

            // Wait returns true once the stop event is set, which ends the loop; otherwise it
            // times out after a second and a check runs.
            while (!_stop.Wait(CheckMilliseconds))

            {

                if (Debugger.IsAttached)

                    continue;



                CheckOnce();

            }

        }



        private void CheckOnce()



        {

            lock (_checkGate)



            {

                var signal = _watchdog.Check(Now());

                // Only a begun stall stores a report, so an end signal with no report held is
                // ignored.
                if (signal == HangSignal.Hung)

                    _report = CrashReporter.ReportHang(_watchdog.StalledSeconds);

                else if (signal == HangSignal.Recovered && _report is not null)



                {

                    CrashReporter.HangEnded(_report, _watchdog.StalledSeconds);

                    _report = null;

                }

            }

        }

    }

}
