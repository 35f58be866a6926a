/*
 * Carries one set of search filters: price and count ranges, keywords, a free flag and the chosen
 * categories.
 */
using System.Collections.Generic;

namespace PELSAVEL.TopCoins.Delegates
{
    public class ThreadParameters
    {
        public int MinPrice { get; set; }

        public int MaxPrice { get; set; }

        public string Keywords { get; set; }

        public int MinCount { get; set; }

        public int MaxCount { get; set; }

        public bool IsFree { get; set; }

        public List<category> SelectedCategories { get; set; }
    }
}
