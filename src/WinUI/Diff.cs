using System;
using System.Collections.Generic;

namespace WinUI
{
    /// <summary>
    /// How a span of lines compares: the same on both sides, changed, only in the source
    /// (expected) or only in the destination (received).
    /// </summary>
    public enum DiffResultSpanStatus
    {
        NoChange,
        Replace,
        DeleteSource,
        AddDestination
    }

    /// <summary>
    /// One line of compared text.
    /// </summary>
    public class TextLine
    {
        public TextLine(string Line)
        {
            this.Line = Line;
        }

        public string Line { get; private set; }
    }

    /// <summary>
    /// A run of Length lines starting at SourceIndex in the source and DestIndex in the
    /// destination. The index of a side the span does not touch is -1.
    /// </summary>
    public class DiffResultSpan
    {
        public DiffResultSpan(DiffResultSpanStatus Status, int SourceIndex, int DestIndex, int Length)
        {
            this.Status = Status;
            this.SourceIndex = SourceIndex;
            this.DestIndex = DestIndex;
            this.Length = Length;
        }

        public DiffResultSpanStatus Status { get; private set; }
        public int SourceIndex { get; private set; }
        public int DestIndex { get; private set; }
        public int Length { get; private set; }
    }

    /// <summary>
    /// Line by line comparison of two texts, built on their longest common subsequence of lines.
    /// </summary>
    public class Diff
    {
        /// <summary>
        /// The lines of one compared text. Null or empty text has no lines; "\r\n", "\n" and "\r"
        /// all end a line.
        /// </summary>
        public class DiffList
        {
            private List<TextLine> _Lines = new List<TextLine>();

            public DiffList(string Text)
            {
                if (!string.IsNullOrEmpty(Text))
                {
                    foreach (string _Line in Text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
                    {
                        _Lines.Add(new TextLine(_Line));
                    }
                }
            }

            public int Count
            {
                get { return _Lines.Count; }
            }

            public TextLine GetByIndex(int Index)
            {
                return _Lines[Index];
            }
        }

        /// <summary>
        /// The compared texts and the spans that cover them in order.
        /// </summary>
        public class DiffResults
        {
            public DiffList Source { get; internal set; } = new DiffList(null);
            public DiffList Destination { get; internal set; } = new DiffList(null);
            public List<DiffResultSpan> Results { get; private set; } = new List<DiffResultSpan>();
        }

        /// <summary>
        /// Compares Destination with Source. Lines left between two common runs are paired as
        /// Replace as far as both sides have lines; the rest are DeleteSource or AddDestination.
        /// </summary>
        public static DiffResults Compare(string Source, string Destination)
        {
            DiffResults _Results = new DiffResults();
            _Results.Source = new DiffList(Source);
            _Results.Destination = new DiffList(Destination);

            int _SourceCount = _Results.Source.Count;
            int _DestCount = _Results.Destination.Count;

            // _Common[s, d] is the length of the longest common subsequence of the lines from s
            // and d onwards.
            int[,] _Common = new int[_SourceCount + 1, _DestCount + 1];
            for (int s = _SourceCount - 1; s >= 0; s--)
            {
                for (int d = _DestCount - 1; d >= 0; d--)
                {
                    _Common[s, d] = IsSame(_Results, s, d) ? _Common[s + 1, d + 1] + 1 : Math.Max(_Common[s + 1, d], _Common[s, d + 1]);
                }
            }

            int _Source = 0;
            int _Dest = 0;
            int _GapSource = 0;
            int _GapDest = 0;
            while (_Source < _SourceCount && _Dest < _DestCount)
            {
                if (IsSame(_Results, _Source, _Dest))
                {
                    AddGap(_Results, _GapSource, _Source, _GapDest, _Dest);

                    int _Length = 0;
                    while (_Source + _Length < _SourceCount && _Dest + _Length < _DestCount && IsSame(_Results, _Source + _Length, _Dest + _Length))
                    {
                        _Length++;
                    }
                    _Results.Results.Add(new DiffResultSpan(DiffResultSpanStatus.NoChange, _Source, _Dest, _Length));

                    _Source += _Length;
                    _Dest += _Length;
                    _GapSource = _Source;
                    _GapDest = _Dest;
                }
                else if (_Common[_Source + 1, _Dest] >= _Common[_Source, _Dest + 1])
                {
                    _Source++;
                }
                else
                {
                    _Dest++;
                }
            }
            AddGap(_Results, _GapSource, _SourceCount, _GapDest, _DestCount);

            return _Results;
        }

        private static bool IsSame(DiffResults _Results, int SourceIndex, int DestIndex)
        {
            return _Results.Source.GetByIndex(SourceIndex).Line == _Results.Destination.GetByIndex(DestIndex).Line;
        }

        private static void AddGap(DiffResults _Results, int SourceStart, int SourceEnd, int DestStart, int DestEnd)
        {
            int _Replaced = Math.Min(SourceEnd - SourceStart, DestEnd - DestStart);
            if (_Replaced > 0)
            {
                _Results.Results.Add(new DiffResultSpan(DiffResultSpanStatus.Replace, SourceStart, DestStart, _Replaced));
            }
            if (SourceEnd - SourceStart > _Replaced)
            {
                _Results.Results.Add(new DiffResultSpan(DiffResultSpanStatus.DeleteSource, SourceStart + _Replaced, -1, SourceEnd - SourceStart - _Replaced));
            }
            if (DestEnd - DestStart > _Replaced)
            {
                _Results.Results.Add(new DiffResultSpan(DiffResultSpanStatus.AddDestination, -1, DestStart + _Replaced, DestEnd - DestStart - _Replaced));
            }
        }
    }
}
