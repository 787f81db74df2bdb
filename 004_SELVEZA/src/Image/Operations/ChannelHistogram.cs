using System;

namespace SELVEZA.Image.Operations
{
    /// <summary>
    /// This class represents a contrast histogram for a single channel. Each
    /// element contains the total number of pixels at that intensity. The size of
    /// the histogram is the number of levels in the intensity histogram. The
    /// PixelCount member provides the total number of pixels represented. The
    /// object supports indexing and caches the pixel count once it is counted.
    /// </summary>
    public class ChannelHistogram
    {
        /// <summary>
        /// Count the pixels represented in the histogram
        /// </summary>
        private void CountPixels()
        {
            // The sum has no overflow check, so very large images can wrap around.
            _iPixelCount = 0;
            for (int i = 0; i < _iSize; i++)
                _iPixelCount += _arrCountTable[i];
        }

        private int[] _arrCountTable;   // pixel count per level
        private int _iSize = 0;         // Size dimension
        private int _iRange;
        private int _iPixelCount = -1;        // Count of pixel values represented

        /// <summary>
        /// Empty constructor.
        /// </summary>
        protected ChannelHistogram()
        {
        }

        /// <summary>
        /// Resize and reinitialize the histogram.
        /// </summary>
        /// <param name="iSize">
        /// Number of elements for the histogram (1 - 65536)
        /// </param>
        public void Resize(int iSize)
        {
            // Negative sizes pass this check and then fail when the array is allocated.
            if ((iSize == 0) || (iSize > 65536))
            {
                throw new Exception("Invalid Histogram constructor!");
            }
            else if (_arrCountTable != null && _arrCountTable.Length > 0)
            {
                // Same size keeps the array as is, counts included.
                if (_iSize == iSize)
                    return;

                Array.Clear(_arrCountTable, 0, _arrCountTable.Length);
            }
            _arrCountTable = new int[iSize];
            _iSize = iSize;
            // Range is the highest level index: 256 levels give 255.
            _iRange = (iSize - 1);
            // Marks the cached pixel count as stale.
            _iPixelCount = -1;
        }

        /// <summary>
        /// Return the lowest level for which the pixels at and above it
        /// do not exceed the given count.
        /// </summary>
        /// <param name="count">
        /// Maximum number of pixels; on return, the number of pixels at and
        /// above the returned level.
        /// </param>
        public int FindLevel(ref int count)
        {
            int iMax = count;
            // Walks down from the top bin while the running total stays within the limit: counts
            // 5,3,2 with limit 5 return level 1 and count 5.
            int iTotal = _arrCountTable[_iSize - 1]; // Highest intensity bin
            int iLevel = _iSize - 1; // Bin number of bin with this intensity

            // The top bin is always included even when it alone exceeds the limit, and the loop
            // stops at level 0.
            while (iLevel > 0 && iTotal + _arrCountTable[iLevel - 1] <= iMax)
            {
                iLevel--;
                iTotal += _arrCountTable[iLevel]; // Count lower bins
            }
            count = iTotal; // Levels under the max

            return iLevel; // Return the max bin number
        }

        /// <summary>
        /// Return the number of pixels in this histogram at or above
        /// the given level.
        /// </summary>
        /// <param name="level">
        /// zero-based level of the histogram
        /// </param>
        /// <returns>
        /// number of pixels at or above the level
        /// </returns>
        public int CountAbove(int level)
        {
            // Negative levels are not checked and throw on indexing.
            if (level >= _iSize)
                return 0;

            int iTotal = 0; // total pixel count for all levels above this level
            while (level < _iSize) {
                iTotal += _arrCountTable[level++];
            }
            return iTotal;
        }

        /// <summary>
        /// Clear the histogram
        /// </summary>
        public void Clear()
        {
                _arrCountTable = null;
                _arrCountTable = new int[_iSize];
                _iPixelCount = -1;
        }

        /// <summary>
        /// Clone current histogram
        /// </summary>
        /// <returns>New Histogram</returns>
        public ChannelHistogram Clone()
        {
            return new ChannelHistogram(this);
        }

        /// <summary>
        /// Copy constructor. Needed because just assigning objects
        /// does a shallow copy.
        /// </summary>
        /// <param name="theChannelHistogram">
        /// Reference to ChannelHistogram to copy from.
        /// </param>
        public ChannelHistogram(ChannelHistogram theChannelHistogram)
        {
            _iSize = 0;
            // don't do anything if copying ourself onto us
            if (this == theChannelHistogram) return;

            Resize(theChannelHistogram._iSize);
            for (int iPos = 0; iPos < theChannelHistogram._arrCountTable.Length; iPos++)
                _arrCountTable[iPos] = theChannelHistogram._arrCountTable[iPos];

            _iPixelCount = theChannelHistogram._iPixelCount;
        }

        /// <summary>
        /// Init the histogram with the given size.
        /// </summary>
        /// <param name="size">
        /// Number of levels in the histogram
        /// </param>
        public ChannelHistogram(int size)
        {
            _iSize = 0;
            Resize(size);
        }

        /// <summary>
        /// Number of levels in histogram
        /// </summary>
        public int Size { get { return _iSize; } }

        /// <summary>
        /// Histogram max intensity range
        /// </summary>
        public int Range { get { return _iRange; } }

        /// <summary>
        /// Return the number of pixels represented in the histogram.
        /// </summary>
        /// <returns>
        /// Number of pixels whose values are in the histogram
        /// </returns>
        public int PixelCount
        {
            get
            {
                // Setting a bin through the indexer resets the cache, so the count is taken again.
                if (_iPixelCount == -1) // Need count ?
                    CountPixels(); // Count pixels represented

                return _iPixelCount;
            }
        }

        /// <summary>
        /// Obtain the first level in the histogram with a non-zero count
        /// </summary>
        public int MinLevel
        {
            get
            {
                for (int i = 0; i < _iSize; i++)
                    if (_arrCountTable[i] != 0)
                        return i;

                // An empty histogram reports level 0, the same as one with pixels only at 0.
                return 0;
            }
        }

        /// <summary>
        /// Obtain the highest level in the histogram with a non-zero count
        /// </summary>
        public int MaxLevel
        {
            get
            {
                int i = _iSize - 1;
                for (; i > 0; i--)
                    if (_arrCountTable[i] != 0)
                        break;
                return i;
            }
        }

        /// <summary>
        /// Obtain the level of the bin with the max number of pixels
        /// </summary>
        public int MaxCountLevel
        {
            get
            {
                int max = 0;
                int maxlevel = 0;
                for (int l = 0; l < _iSize; l++)
                {
                    // Ties go to the later bin, so the highest level among equal maxima wins.
                    if (_arrCountTable[l] < max) continue;
                    max = _arrCountTable[l];
                    maxlevel = l;
                }
                return maxlevel;
            }
        }

        /// <summary>
        /// Obtain the count of the bin with the max number of pixels
        /// </summary>
        public int MaxCount
        {
            get
            {
                int max = 0;
                for (int l = 0; l < _iSize; l++)
                {
                    if (_arrCountTable[l] < max) continue;
                    max = _arrCountTable[l];
                }
                return max;
            }
        }

        /// <summary>
        /// Average pixel value in the histogram
        /// </summary>
        public int Average
        {
            get
            {
                if (_iPixelCount == -1) CountPixels(); // get pixel count

                double dAverage = 0; // average pixel value accumulator
                for (int level = 0; level < _iSize; level++)
                    dAverage += (double)_arrCountTable[level] * level;

                // An empty histogram divides 0 by 0 in double, giving NaN, and the cast to int
                // does not throw.
                return (int)(dAverage / _iPixelCount);
            }
        }

        /// <summary>
        /// Index into the histogram
        /// </summary>
        public int this[int iIndex]
        {
            get
            {
                return _arrCountTable[iIndex];
            }

            set
            {
                _arrCountTable[iIndex] = value;
                _iPixelCount = -1;
            }
        }
    }
}
