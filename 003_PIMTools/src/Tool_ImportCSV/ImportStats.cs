/*
 * Counts articles and article variations added and updated, plus executed commands, during an
 * import. Increments go through Interlocked, so concurrent callers do not lose counts, and each
 * getter returns the current field value.
 */
using System.Threading;

namespace de.BrileTia.PIM.Tools.Import
{
    internal class ImportStats
    {
        private int _ArtikelAdded;
        private int _ArtikelUpdated;

        private int _ArtikelVariationAdded;
        private int _ArtikelVariationUpdated;

        private int _ExecutedCommands;

        public int ArtikelAdded
            => _ArtikelAdded;

        public int ArtikelUpdated
            => _ArtikelUpdated;

        public int ArtikelVariationAdded
            => _ArtikelVariationAdded;

        public int ArtikelVariationUpdated
            => _ArtikelVariationUpdated;

        public int ExecutedCommands
            => _ExecutedCommands;

        /// <summary>
        /// Interlocked.Increment wraps from int.MaxValue to int.MinValue without throwing.
        /// </summary>
        internal void IncrementArtikelAddedCounter()
            => Interlocked.Increment(ref _ArtikelAdded);

        internal void IncrementArtikelUpdatedCounter()
            => Interlocked.Increment(ref _ArtikelUpdated);

        internal void IncrementArtikelVariationAddedCounter()
            => Interlocked.Increment(ref _ArtikelVariationAdded);

        internal void IncrementArtikelVariationUpdatedCounter()
            => Interlocked.Increment(ref _ArtikelVariationUpdated);

        internal void IncrementCommandCounter()
            => Interlocked.Increment(ref _ExecutedCommands);
    }
}
