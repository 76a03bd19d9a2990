/*
 * Tracks the limits for one archive extraction: a byte allowance that shrinks as entries are
 * written, a running count of extracted files, and a per-entry compression ratio ceiling.
 * EnsureCanConsume and EnsureRatioWithinLimit only check, while Consume and CountExtractedFile
 * also update the state, and every breach throws InvalidOperationException. Remaining and
 * ExtractedFiles are never reset, so each archive needs a fresh instance.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Infrastructure
{
    /// <summary>
    /// Treat the archive with a total "budget" for its extraction.
    /// </summary>
    public sealed class ExtractionBudget
    {
        /// <summary>
        /// The total allowed uncompressed in bytes.
        /// </summary>
        public long MaxAllowedSize { get; }

        /// <summary>
        /// The max allowed entries. Each file will account for an entry, the directories included.
        /// </summary>
        public int MaxEntries { get; }

        /// <summary>
        /// The maximum allowed compression ratio. If a single file reports a ratio above this, that is a "compression bomb."
        /// Example: uncompressed size is 100,000,000 and compressed size is 1,000, the ratio is 100,000, resulting in a compression "bomb" that must be revised.
        /// </summary>
        public float MaxRatio { get; }

        /// <summary>
        /// The remaining bytes before hitting the limit.
        /// </summary>
        public long Remaining { get; private set; }
        
        /// <summary>
        /// Number of files have been extracted.
        /// <remarks>Directories not included.</remarks>
        /// </summary>
        public long ExtractedFiles { get; set; }
        
        /// <summary>
        /// Treat the archive with a total "budget" for its extraction.
        /// </summary>
        /// <param name="configuration">Use the default <see cref="ISourceResolverConfiguration"/> to configure the budget.</param>
        public ExtractionBudget(ISourceResolverConfiguration configuration) : this(configuration.MaxScanSize, configuration.MaxFileCount, configuration.MaxExtractionRatio){}
        
        public ExtractionBudget(long maxAllowedSize, int maxEntries, float maxRatio)
        {
            MaxAllowedSize = maxAllowedSize;
            MaxEntries = maxEntries;
            MaxRatio = maxRatio;
            Remaining = maxAllowedSize;
        }
        
        /// <summary>
        /// Compares without deducting, so it can be used to pre-check an entry's declared size
        /// before any bytes are written.
        /// </summary>
        public void EnsureCanConsume(long bytes)
        {
            if (bytes > Remaining)
            {
                throw new InvalidOperationException("Cumulative extraction size exceeded the maximum allowed size.");
            }
        }
        
        /// <summary>
        /// Checks before subtracting, so a failed call leaves Remaining unchanged: with a limit of
        /// 100, Consume(60) leaves 40 and a following Consume(50) throws.
        /// </summary>
        public void Consume(long bytes)
        {
            EnsureCanConsume(bytes);
            Remaining -= bytes;
        }

        /// <summary>
        /// Increments before comparing, so with MaxEntries 3 the fourth call throws, and the
        /// counter stays at 4 afterwards.
        /// </summary>
        public void CountExtractedFile()
        {
            ExtractedFiles++;

            if (ExtractedFiles > MaxEntries)
            {
                throw new InvalidOperationException($"The archive contains too many files. Maximum allowed is {MaxEntries}.");
            }
        }
        
        public void EnsureRatioWithinLimit(long uncompressedSize, long compressedSize)
        {
            // A compressed size of zero or less skips the check instead of dividing by it.
            if (compressedSize <= 0)
            {
                return;
            }

            // Float division: 100,000,000 over 1,000 gives 100,000, which throws when MaxRatio is
            // 100; a ratio exactly equal to MaxRatio passes.
            if ((float)uncompressedSize / compressedSize > MaxRatio)
            {
                throw new InvalidOperationException($"The compression ratio of the archive exceeds the maximum allowed ratio of {MaxRatio}.");
            }
        }
    }
}
