/*
 * A page of results: the items plus the offset and total count that go with them.
 */
namespace Alrerel.Models
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class PagedList<T>
    {
        public PagedList()
        {
            this.Items = new List<T>();
        }

        public int Offset { get; set; }

        public int TotalResults { get; set; }

        public List<T> Items { get; set; }

        /// <summary>
        /// Appends the incoming items but replaces Offset and TotalResults, so after loading page
        /// two the list holds both pages and page two's offset.
        /// </summary>
        public void AddRange(PagedList<T> pagedList)
        {
            this.Offset = pagedList.Offset;
            this.TotalResults = pagedList.TotalResults;
            this.Items.AddRange(pagedList?.Items);
        }

        public void Clear()
        {
            this.Items.Clear();
            this.TotalResults = 0;
        }
    }
}
