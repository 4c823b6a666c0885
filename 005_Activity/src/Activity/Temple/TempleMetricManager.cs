/*
 * Collects Temple play metrics as child metrics of the base activity metric manager. Sidestep
 * distance, arm raises, squats and puzzles build up through the Report methods during play.
 * CalculateFinalMetrics then derives the squat and puzzle success fractions from those counts and
 * their attempt totals. When a category had no attempts, its metrics are dropped from the report.
 */
using General;
using General.Configuration;
using General.Globals;
using General.PlayHistory;
using Jaltador.Serializable;
using WCF;

namespace Activity.Temple {
    public class TempleMetricManager : ActivityMetricManager {
        private readonly DistanceMetric _distSidestepped = new DistanceMetric(Metrics.MetricID.distSidestepped);
        private readonly IntMetric _numArmRaises = new IntMetric(Metrics.MetricID.numArmRaises);
        private readonly PercentMetric _squatSuccess = new PercentMetric(Metrics.MetricID.squatSuccess);
        private readonly IntMetric _numSquats = new IntMetric(Metrics.MetricID.numSquats);
        /// <summary>
        /// This counts every reported squat attempt, successful or not, and is the denominator for
        /// _squatSuccess.
        /// </summary>
        private int _totalPossibleSquats = 0;
        
        private readonly PercentMetric _puzzleSuccess = new PercentMetric(Metrics.MetricID.puzzleSuccess);
        private readonly IntMetric _numPuzzlesSolved = new IntMetric(Metrics.MetricID.numPuzzlesSolved);
        private int _totalPuzzles = 0;
        
        public TempleMetricManager() : base(ModuleType.Temple, Singleton<PortalService>.Instance, Singleton<PlayHistoryManager>.Instance) {
            AddChildMetric(_distSidestepped);
            AddChildMetric(_numArmRaises);
            AddChildMetric(_squatSuccess);
            AddChildMetric(_numSquats);
            AddChildMetric(_puzzleSuccess);
            AddChildMetric(_numPuzzlesSolved);
        }

        /// <summary>
        /// The success fraction is successes divided by attempts. Example: 6 successful squats out
        /// of 8 gives 0.75. With no attempts, both related metrics are removed, so 0/0 is never
        /// computed or reported.
        /// </summary>
        public override void CalculateFinalMetrics() {
            base.CalculateFinalMetrics();
            if (_totalPossibleSquats > 0) {
                _squatSuccess.ValueTyped = _numSquats.ValueTyped / (float)_totalPossibleSquats;
            } else {
                RemoveChildMetric(_squatSuccess);
                RemoveChildMetric(_numSquats);
            }
            
            if (_totalPuzzles > 0) {
                _puzzleSuccess.ValueTyped = _numPuzzlesSolved.ValueTyped / (float)_totalPuzzles;
            } else {
                RemoveChildMetric(_puzzleSuccess);
                RemoveChildMetric(_numPuzzlesSolved);
            }
        }

        /// <summary>
        /// This is called every frame with the absolute lateral distance moved that frame, so the
        /// total is the overall distance travelled sideways.
        /// </summary>
        public void ReportSideStepDistance(float amount) {
            _distSidestepped.Increment(amount);
        }

        /// <summary>
        /// Each puzzle answer is counted as one arm raise.
        /// </summary>
        public void ReportPuzzleAnswer() {
            _numArmRaises.Increment();
        }

        public void ReportSquat(bool isSuccess) {
            _totalPossibleSquats++;
            if (isSuccess) {
                _numSquats.Increment();
            }
        }

        /// <summary>
        /// Puzzles follow the same pattern as squats: every call adds an attempt, and only
        /// successes raise the solved count.
        /// </summary>
        public void ReportPuzzleFinished(bool isSuccess) {
            _totalPuzzles++;
            if (isSuccess) { 
                _numPuzzlesSolved.Increment();
            }
        }

    }
}
