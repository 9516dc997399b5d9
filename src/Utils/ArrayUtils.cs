/*
 * Adds an in-place Sort extension to ObservableCollection. It is a bubble sort that orders items
 * ascending by the key that selector returns, compared with Comparer<TValue>.Default. Each outer
 * pass carries the largest remaining key up to index n.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace RingTone.Utils
{
    public static class ArrayUtils
    {
        public static void Sort<TSource, TValue>(
            this ObservableCollection<TSource> source,
            Func<TSource, TValue> selector)
        {
            // n 為陣列長度
            // i 為要被排序的資料位置

            // 控制陣列內的數值一一由小排序最大 
            for(int n = source.Count - 1; n >= 0; n--)
            {
                // 控制要排序的資料(由第二位開始要被排序)
                for(int i = 1; i <= n; i++)
                {
                    TSource value1 = source[i - 1];
                    TSource value2 = source[i];
                    TValue compared1 = selector(value1);
                    TValue compared2 = selector(value2);
                    Comparer<TValue> comparer = Comparer<TValue>.Default;
                    
                    // 前比後大(ex：34, 9 -> 9, 34)
                    if (comparer.Compare(compared1, compared2) > 0)
                    { 
                        // 對調值與插入動作（換值）
                        source.Remove(value1);
                        // Removing value1 from i-1 and inserting it at i swaps the neighbours, so
                        // keys 34, 9 become 9, 34. Keys that compare equal are never swapped.
                        source.Insert(i, value1);
                    }
                }
            }
        }
    }
}
