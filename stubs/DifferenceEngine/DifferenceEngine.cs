// Stand-in for the DifferenceEngine diff library (not served by any package registry): the
// members the compare code calls, with the diff itself computed by the DiffPlex package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DiffPlex;

namespace DifferenceEngine
{
    public enum DiffEngineLevel { FastImperfect, Medium, SlowPerfect }

    public enum DiffResultSpanStatus { NoChange, Replace, DeleteSource, AddDestination }

    public interface IDiffList
    {
        int Count();
        IComparable GetByIndex(int index);
    }

    /// <summary>One line: the text shown, and the key it is compared by.</summary>
    public class TextLine : IComparable
    {
        public string Line;
        public string Key;

        public TextLine(string line, string key)
        {
            Line = line;
            Key = key;
        }

        public int CompareTo(object obj)
        {
            return string.CompareOrdinal(Key, ((TextLine)obj).Key);
        }
    }

    /// <summary>The lines of a log: each compared from skipChars on, optionally ignoring case and white space.</summary>
    public class DiffList_TextFile : IDiffList
    {
        private readonly List<TextLine> mLines = new List<TextLine>();

        public DiffList_TextFile(List<KeyValuePair<string, string>> lines, int skipChars, bool ignoreCase, bool ignoreWhiteSpace)
        {
            foreach (var pair in lines)
            {
                string text = pair.Value ?? string.Empty;
                string key = skipChars > 0 ? (text.Length > skipChars ? text.Substring(skipChars) : string.Empty) : text;
                if (ignoreWhiteSpace)
                {
                    key = new string(key.Where(c => !char.IsWhiteSpace(c)).ToArray());
                }
                if (ignoreCase)
                {
                    key = key.ToLowerInvariant();
                }
                mLines.Add(new TextLine(text, key));
            }
        }

        public int Count()
        {
            return mLines.Count;
        }

        public IComparable GetByIndex(int index)
        {
            return mLines[index];
        }
    }

    public class DiffResultSpan
    {
        public DiffResultSpanStatus Status { get; }
        public int SourceIndex { get; }
        public int DestIndex { get; }
        public int Length { get; }

        public DiffResultSpan(DiffResultSpanStatus status, int sourceIndex, int destIndex, int length)
        {
            Status = status;
            SourceIndex = sourceIndex;
            DestIndex = destIndex;
            Length = length;
        }
    }

    public class DiffEngine
    {
        private readonly ArrayList mReport = new ArrayList();

        /// <summary>
        /// The level argument is ignored here: every level gets the same line diff from DiffPlex,
        /// whereas the DifferenceEngine library picks a faster, less exact search for the lower
        /// levels.
        /// </summary>
        public double ProcessDiff(IDiffList source, IDiffList destination, DiffEngineLevel level)
        {
            DateTime start = DateTime.Now;
            mReport.Clear();
            string[] a = Enumerable.Range(0, source.Count()).Select(i => ((TextLine)source.GetByIndex(i)).Key).ToArray();
            string[] b = Enumerable.Range(0, destination.Count()).Select(i => ((TextLine)destination.GetByIndex(i)).Key).ToArray();
            var result = Differ.Instance.CreateCustomDiffs(string.Join("\n", a), string.Join("\n", b), false, s => a.Length == 0 && b.Length == 0 ? new string[0] : s.Split('\n'));
            int sourcePos = 0, destPos = 0;
            foreach (var block in result.DiffBlocks)
            {
                AddNoChange(ref sourcePos, ref destPos, block.DeleteStartA - sourcePos);
                int replaced = Math.Min(block.DeleteCountA, block.InsertCountB);
                if (replaced > 0)
                {
                    mReport.Add(new DiffResultSpan(DiffResultSpanStatus.Replace, block.DeleteStartA, block.InsertStartB, replaced));
                }
                if (block.DeleteCountA > replaced)
                {
                    mReport.Add(new DiffResultSpan(DiffResultSpanStatus.DeleteSource, block.DeleteStartA + replaced, -1, block.DeleteCountA - replaced));
                }
                if (block.InsertCountB > replaced)
                {
                    mReport.Add(new DiffResultSpan(DiffResultSpanStatus.AddDestination, -1, block.InsertStartB + replaced, block.InsertCountB - replaced));
                }
                sourcePos = block.DeleteStartA + block.DeleteCountA;
                destPos = block.InsertStartB + block.InsertCountB;
            }
            AddNoChange(ref sourcePos, ref destPos, a.Length - sourcePos);
            return (DateTime.Now - start).TotalSeconds;
        }

        private void AddNoChange(ref int sourcePos, ref int destPos, int length)
        {
            if (length <= 0)
            {
                return;
            }
            mReport.Add(new DiffResultSpan(DiffResultSpanStatus.NoChange, sourcePos, destPos, length));
            sourcePos += length;
            destPos += length;
        }

        public ArrayList DiffReport()
        {
            return mReport;
        }
    }
}
