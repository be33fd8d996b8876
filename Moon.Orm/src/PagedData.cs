/*
 * Holds a total row count and a page size, and derives the page count from them by rounding up.
 * Both counts are plain settable state, and PageSumCount recomputes from their current values on
 * each read. The type parameter T is not used by these members.
 */
namespace Moon.Orm
{
    /// <summary>
    /// Pagination parameter object.
    /// </summary>
    public class PagedData<T>
    {
        private long m_sumDataCount;
        private long m_onePageDataCount;
        public PagedData(long sumDataCount, long onePageDataCount)
        {
            m_sumDataCount = sumDataCount;
            m_onePageDataCount = onePageDataCount;
        }
        public long SumDataCount
        {
            get
            {
                return m_sumDataCount;
            }
            set
            {
                m_sumDataCount = value;
            }
        }
        public long OnePageDataCount
        {
            get
            {
                return m_onePageDataCount;
            }
            set
            {
                m_onePageDataCount = value;
            }
        }

        /// <summary>
        /// The total number of page.
        /// </summary>
        public long PageSumCount
        {
            get
            {
                long pageSumCount;
                // A total of zero or below gives 0 pages without dividing, so the page size is not
                // consulted in that case.
                if (m_sumDataCount > 0)
                {
                    // OnePageDataCount must be nonzero whenever SumDataCount is positive.
                    long pageAverage = m_sumDataCount / m_onePageDataCount;
                    long remainder = m_sumDataCount % m_onePageDataCount;
                    // With 25 rows at 10 per page, the quotient is 2 and the remainder 5, giving 3
                    // pages. With 20 rows, the remainder is 0, giving 2 pages.
                    if (remainder == 0)
                    {
                        pageSumCount = pageAverage;
                    }
                    else
                    {
                        // Inside checked, an overflow throws OverflowException instead of
                        // wrapping.
                        pageSumCount = checked(pageAverage + 1);
                    }
                }
                else
                {
                    pageSumCount = 0;
                }
                return pageSumCount;
            }
        }

    }
}
