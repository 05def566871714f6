/*
 * Keeps a cursor shape plus two nested counters, one for starting and one for waiting, and calls
 * the abstract Inva when the visible state may change. Each counter triggers Inva only when it
 * goes from 0 to 1 or from 1 to 0.
 */
namespace BelsaVo.Wf {
    public abstract class CursorManagerBase {
        protected int StartingCount = 0;
        protected int WaitCount = 0;

        private CursorType current;
        public CursorType Current {
            get { return current; }
            set { 
                // Assigning the value already held returns early, so Inva runs only on a real
                // change.
                if(current==value) return;
                current = value;
                Inva();
            }
        }

        /// <summary>
        /// Both counters must be zero as well as the shape being Default.
        /// </summary>
        public bool IsDefault => StartingCount == 0 && WaitCount == 0 && Current == CursorType.Default;

        public bool IsWait => WaitCount > 0;

        public void SetDefault() => Current = CursorType.Default;
        public void SetHand() => Current = CursorType.Hand;
        /// <summary> Wait(Starting)/Link/Text </summary>
        public void SetSpecial(CursorType type) => Current = type;
        public void SetStarting() {
            StartingCount++;
            // For example, three nested SetStarting calls raise the count to 3 but call Inva once.
            if (StartingCount == 1) Inva();
        }
        public void EndStarting() {
            // An EndStarting call at zero is ignored, so the count never goes negative.
            if (StartingCount == 0) return;
            StartingCount--;
            if (StartingCount == 0) Inva();
        }
        public virtual void SetWait() {
            WaitCount++;
            if (WaitCount == 1) Inva();
        }
        public virtual void EndWait() {
            if (WaitCount == 0) return;
            WaitCount--;
            if (WaitCount == 0) Inva();
        }
        protected abstract void Inva();
    }
}
