/*
 * Tracks a zero-based cursor over a capped record set split into pages. Count is the effective
 * number of records: the smallest of TotalCount, MaxRows and PageSize times MaxPageCount. Every
 * page number, offset and bounds check derives from Count. Changing the sizes does not move the
 * cursor, which may then lie beyond Count until Current or CurrentPage is set again.
 */
using System;

namespace Evvilix.eShop.Web.Base;

public class PageControl : IDisposable
{
    private int m_current;

    private bool m_disposed;

    private int m_maxPageCount = 32767;

    private int m_pageSize = 20;

    public PageControl()
    {
        TotalCount = 32767;
        MaxRows = 32767;
    }

    public int StartRecord { get; set; }

    public int MaxRows { get; set; }

    public int MaxPageCount
    {
        get { return m_maxPageCount; }
        set { m_maxPageCount = value < 1 ? 1 : value; }
    }

    public int TotalCount { get; set; }

    public int PageSize
    {
        get { return m_pageSize; }
        set { m_pageSize = value < 1 ? 1 : value; }
    }

    /// <summary>
    /// 32767 is the ceiling when either factor is at that value or the product goes negative.
    /// Example: PageSize 20 and MaxPageCount 3 give a cap of 60. With MaxRows at 32767, a
    /// TotalCount of 45 yields 45, and a TotalCount of 100 yields 60.
    /// </summary>
    public int Count
    {
        get
        {
            var num = 32767;
            if (PageSize < 32767 && MaxPageCount < 32767)
            {
                num = PageSize * MaxPageCount;
                if (num < 0)
                {
                    num = 32767;
                }
            }

            if (TotalCount <= MaxRows)
            {
                if (TotalCount >= num)
                {
                    return num;
                }

                return TotalCount;
            }

            if (MaxRows > num)
            {
                return num;
            }

            return MaxRows;
        }
        // Assigning Count sets TotalCount, floored at 0, so the value read back may still be
        // lowered by MaxRows or the page cap.
        set { TotalCount = value < 0 ? 0 : value; }
    }

    public int Current
    {
        get { return m_current; }
        // Clamps into 0 to Count minus 1, or 0 when empty. For example, with a Count of 45,
        // assigning 50 stores 44.
        set
        {
            if (value <= 0)
            {
                m_current = 0;
            }
            else if (value < Count)
            {
                m_current = value;
            }
            else if (Count == 0)
            {
                m_current = 0;
            }
            else
            {
                m_current = Count - 1;
            }
        }
    }

    public bool IsFirstEntry => m_current == 0;

    public bool IsLastEntry
    {
        get
        {
            if (Count != 0)
            {
                return m_current == Count - 1;
            }

            return true;
        }
    }

    public int PageCount
    {
        get
        {
            if (Count != 0)
            {
                // Ceiling division: 45 records in pages of 20 gives 3 pages. An empty set still
                // reports one page.
                return (Count - 1) / PageSize + 1;
            }

            return 1;
        }
    }

    public int CurrentPage
    {
        get { return m_current / PageSize + 1; }
        // Page numbers are one-based. Any page at or past the last one jumps to the last page's
        // first record, e.g. page 5 of 45 records gives offset 40.
        set
        {
            if (value <= 0)
            {
                m_current = 0;
            }
            else if (value >= PageCount)
            {
                m_current = LastPageStartOffset;
            }
            else
            {
                m_current = (value - 1) * PageSize;
            }
        }
    }

    public int CurrentOnPage => m_current - (CurrentPage - 1) * PageSize;

    public bool IsFirstOnPage
    {
        get
        {
            if (Count != 0)
            {
                return m_current == (CurrentPage - 1) * PageSize;
            }

            return true;
        }
    }

    public bool IsLastOnPage
    {
        get
        {
            if (Count != 0)
            {
                // Compares against the last index of a full page. On a short last page, such as
                // records 40 to 44 of 45 with a page size of 20, this is never true.
                return m_current == CurrentPage * PageSize - 1;
            }

            return true;
        }
    }

    public bool IsEmpty => Count == 0;

    public bool IsFirstPage => CurrentPage == 1;

    public bool IsLastPage => CurrentPage == PageCount;

    public int CurrentPageStartOffset => (CurrentPage - 1) * PageSize;

    public int NextPageStartOffset
    {
        get
        {
            // On the last page, this stays at the current page's start rather than running past
            // Count.
            if (CurrentPage >= PageCount)
            {
                return CurrentPageStartOffset;
            }

            return CurrentPageStartOffset + PageSize;
        }
    }

    public int PreviousPageStartOffset
    {
        get
        {
            if (CurrentPage != 1)
            {
                return CurrentPageStartOffset - PageSize;
            }

            return 0;
        }
    }

    public int LastPageStartOffset
    {
        get
        {
            if (PageCount != 1)
            {
                return (PageCount - 1) * PageSize;
            }

            return 0;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!m_disposed)
        {
            m_disposed = true;
        }
    }

    ~PageControl()
    {
        Dispose(false);
    }

    public bool MoveNext()
    {
        // For an empty set, Count minus 1 is -1, so this refuses to move.
        if (m_current >= Count - 1)
        {
            return false;
        }

        m_current++;
        return true;
    }

    public bool MovePrevious()
    {
        if (m_current == 0)
        {
            return false;
        }

        m_current--;
        return true;
    }

    public bool MoveNextPage()
    {
        if (IsLastPage)
        {
            return false;
        }

        m_current = NextPageStartOffset;
        return true;
    }

    public bool MovePreviousPage()
    {
        if (IsFirstPage)
        {
            return false;
        }

        m_current = PreviousPageStartOffset;
        return true;
    }

    public void Reset()
    {
        // Writes the fields directly, restoring construction defaults except MaxRows and
        // StartRecord, which keep their values.
        m_maxPageCount = 32767;
        TotalCount = 32767;
        m_pageSize = 20;
        m_current = 0;
    }
}
