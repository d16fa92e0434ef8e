/*
 * Pairs a category string with a string list; both stay null until assigned.
 */
using System.Collections.Generic;

namespace Common.MLClasses
{
    public class DeleteItems
    {
        public DeleteItems()
        {
        }

        public string Category { get; set; }
        public List<string> ToDelete { get; set; }
    }
}
